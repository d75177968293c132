using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Each test starts from an empty engine world, an empty event bus and its own data folder.
	/// </summary>
	public abstract class World : IDisposable
	{
		/// <summary>The seed of the engine's Random at each start of the test world, so a start deals and plays the same every run.</summary>
		protected const int Seed = 12345;

		protected readonly string dataDir;

		protected World()
		{
			// A new Guid folder per test keeps one test's saved data from another; Dispose deletes
			// it.
			dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			// Also runs before the first Start, so statics left by an earlier test are cleared and
			// Random is seeded.
			Close();
			GameServer.Clear();
		}

		/// <summary>Starts the flavour as the player does and runs its frames for the given seconds of game time.</summary>
		protected static void Start(string flavour, float seconds = 8f)
		{
			Player.Scene.Build(flavour);
			Engine.Run(seconds);
		}

		/// <summary>The app is closed and opened again on the same data (the player's next start): Close, then Start.</summary>
		protected static void Restart(string flavour, float seconds = 8f)
		{
			Close();
			Start(flavour, seconds);
		}

		/// <summary>
		/// Closes the app as its end does: the scene's objects go (and the worker threads with them), then the database
		/// closes; the statics a new process starts without are cleared, and Random is seeded for the next start.
		/// </summary>
		protected static void Close()
		{
			Engine.Reset();
			DBHelper.ResetInstance("mhdb");
			EventBus.Instance.ClearAllEventListeners();
			// These are private statics reached by reflection. If a field is renamed, GetField
			// returns null and SetValue throws.
			foreach (var type in new[] { typeof(MHMonoBehaviour), typeof(MHObject) })
				type.GetField("moduleMaster", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// singletons a fresh start makes anew (RenlaLor registers the xpromo screen with the new flow when made)
			typeof(CrossPromo.RenlaLor).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(Jalbelio.Navigation.Manager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			DRADAFEN.DefaultMagicPackages.Instance.Clear(); // the shop packages, each bound to its start's wallets
			// Seeded last, after everything a start could draw from is cleared, so the next Build
			// deals from Seed.
			UnityEngine.Random.InitState(Seed);
		}

		/// <summary>A file placed in the game server's content folder, as a user places it.</summary>
		protected void Place(string route, string content)
		{
			string file = Path.Combine(dataDir, "server", route);
			// The route may name subfolders, such as cdn/banners, which must exist before the
			// write.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, content);
		}

		/// <summary>Cross-promo campaigns of these types on this placement, with their image, as a user places them.</summary>
		protected void PlaceCampaigns(string placement, params string[] types)
		{
			Place("cdn/banners/towers.png", "PNG");
			// Each type becomes its own campaign, with its slug set to the type name, chance 1 and
			// the is_jalbelio condition. No types gives an empty banner list.
			Place("xpromo/CrossFetch", "{\"banners\": [" + string.Join(", ", types.Select(type =>
				"{\"slug\": \"" + type + "\", \"type\": \"" + type + "\", \"chance\": 1, \"url\": \"https://example.com/towers\", \"placeholders\": [\"" + placement + "\"]," +
				" \"conditions\": {\"AND\": [{\"param\": \"is_jalbelio\", \"op\": \"=\", \"val\": \"1\"}]}," +
				" \"versions\": [{\"slug\": \"v1\", \"image\": {\"short\": \"banners/towers.png\", \"size\": {\"width\": 640, \"height\": 100}}, \"packages\": {}, \"zones\": []}]}")) + "]}");
		}

		/// <summary>The scene object every model-side coroutine runs on.</summary>
		protected static GameObject AddAnimationManager()
		{
			var go = new GameObject("AnimationManager");
			go.AddComponent<ModelAnimator>();
			return go;
		}

		public void Dispose()
		{
			Engine.Reset();
			DBHelper.ResetInstance("mhdb");
			// A file still held open must not fail the test; the folder is then left in temp.
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}
	}
}
