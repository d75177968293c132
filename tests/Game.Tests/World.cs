using System;
using System.IO;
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
		protected readonly string dataDir;

		protected World()
		{
			dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			Engine.Reset();
			GameServer.Clear();
			EventBus.Instance.ClearAllEventListeners();
			foreach (var type in new[] { typeof(LanmeLia), typeof(BelriLin) })
				type.GetField("moduleMaster", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// singletons a fresh start makes anew (RenlaLor registers the xpromo screen with the new flow when made)
			typeof(CrossPromo.RenlaLor).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(Jalbelio.Navigation.Manager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			DRADAFEN.DefaultMagicPackages.Instance.Clear(); // the shop packages, each bound to its start's wallets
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
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}
	}
}
