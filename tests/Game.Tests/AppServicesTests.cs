using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The trackers, crash reporters and modules each flavour's scene and bundle hold, seen from the flavour's start:
	/// what they send reaches the stand-ins of their services (GA, Facebook, Bugsnag, the game server).
	/// </summary>
	public class AppServicesTests : World
	{
		/// <summary>Runs frames with the wall clock going on (the senders work on threads and HTTP) until done, 10 s at most.</summary>
		static void RunUntil(System.Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
			{
				Engine.Step();
				System.Threading.Thread.Sleep(50);
			}
		}

		static List<TrackingChannel.LogEvent> Logged(object owner)
		{
			var logged = new List<TrackingChannel.LogEvent>();
			EventBus.Instance.AddListener<TrackingChannel.LogEvent>(owner, e => logged.Add(e));
			return logged;
		}

		/// <summary>The single player's tracking manager logs the game start.</summary>
		[Fact]
		public void TheSinglePlayerGameStartIsTracked()
		{
			var logged = Logged(this);
			Player.Scene.Build("singleplayer");
			Engine.Run(6f);

			Assert.Contains(logged, e => e.category == "Game" && e.action == "Play");
		}

		/// <summary>The end of a tournament round gives the quests its events (QuestEventsTrackingManager, made by the
		/// tournament's tracking manager): here the cards the player sent home.</summary>
		[Fact]
		public void TheEndOfATournamentRoundLogsItsQuestEvents()
		{
			const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)";
			const string Board = Game + "/Content/GameModal(Clone)";
			const string Next = "MHNavManager/CanvasModal/FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next";
			const string Play = "MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play";
			Start("tournament"); // the practice game, left; then the app opened again on the main menu
			Assert.True(Player.Scene.Tap(Next));
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap(Game + "/CloseButton/Button"));
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton"));
			Engine.Run(5f);
			Restart("tournament");
			var logged = Logged(this);
			Assert.True(Player.Scene.Tap(Play));
			Engine.Run(15f);

			string drawPile = Board + "/slot_deck_draw_1/DeckContainer/Draw/Deck_Draw";
			for (int i = 0; i < 100 && Player.Scene.Find("NewGameButton") == null; i++)
			{
				var top = Player.Scene.Find(drawPile).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Assert.True(Player.Scene.Tap(top != null ? drawPile + "/" + top.name : drawPile));
				Engine.Run(0.4f);
			}
			Assert.True(Player.Scene.Tap("NewGameButton"));
			Engine.Run(40f);

			Assert.Contains(logged, e => e.category == "Game" && e.action == "Lose");
			Assert.Contains(logged, e => e.category + "|" + e.action + "|" + e.label == "Quest|Condition|Foundation cards");
		}

		/// <summary>The volume toggle in the single player's menu turns the sound effects off, and the setting is kept.</summary>
		[Fact]
		public void TheVolumeToggleTurnsTheSoundOff()
		{
			Player.Scene.Build("singleplayer");
			Engine.Run(6f);
			Assert.True(Player.Scene.Tap("NewGameMenuButton"));
			Engine.Run(1f);

			Assert.True(Player.Scene.Tap("VolumeToggleParent"));
			Engine.Run(1f);

			Assert.Equal("SOUND_OFF", Player.Scene.Find("VolumeToggleParent").transform.Find("Text").GetComponent<Text>().text);
			Assert.Equal(0, PlayerPrefs.GetInt("soundEffectsSettingKey"));
		}

		/// <summary>Versus (no menu bar of its own toggle): SoundToggleMHModule puts the volume toggle on the popup layer;
		/// its Off turns the sound effects off, its On back on.</summary>
		[Fact]
		public void ThePopupVolumeToggleTurnsTheSoundOffAndOn()
		{
			const string Toggle = "MHNavManager/CanvasPopup/slot_toggle_volume/VolumeToggleParent(Clone)/Toggle/";
			Player.Scene.Build("versus");
			Engine.Run(3f);

			Assert.True(Player.Scene.Tap(Toggle + "SoundOff"));
			Assert.Equal(0, PlayerPrefs.GetInt("soundEffectsSettingKey"));

			Assert.True(Player.Scene.Tap(Toggle + "SoundOn"));
			Assert.Equal(1, PlayerPrefs.GetInt("soundEffectsSettingKey"));
		}

		/// <summary>Each tracked event is one Google Analytics hit.</summary>
		[Fact]
		public void EachTrackedEventIsOneGoogleAnalyticsHit()
		{
			var logged = Logged(this);
			Player.Scene.Build("versus");
			Engine.Run(3f);

			var hits = GoogleAnalyticsV4.getInstance().Hits.Where(h => h.kind == "event").Select(h => h.parameters["category"] + "|" + h.parameters["action"]);
			Assert.NotEmpty(logged);
			Assert.Equal(logged.Select(e => e.category + "|" + e.action), hits);
		}

		/// <summary>Tracked events are kept in the database, posted to the analytics server, then removed.</summary>
		[Fact]
		public void TrackedEventsArePostedToTheAnalyticsServerAndLeaveTheDatabase()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			var db = MHDBManager.GetHelper();
			Assert.NotEqual(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM MHAnalyticsSchema"));

			RunUntil(() => GameServer.Analytics.Any(a => (string)a["_project"] == "solitaire") && db.ExecuteScalar<int>("SELECT COUNT(*) FROM MHAnalyticsSchema") == 0);

			var posted = GameServer.Analytics.Where(a => (string)a["_project"] == "solitaire").SelectMany(a => a["e"]).ToList();
			Assert.Contains(posted, e => e.ToString().Contains("Session"));
			Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM MHAnalyticsSchema"));
		}

		/// <summary>Facebook app events are on: coming back from the background logs ActivateApp.</summary>
		[Fact]
		public void ComingBackFromTheBackgroundActivatesTheAppOnFacebook()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			int before = Facebook.Unity.FB.LoggedEvents.Count(e => e == "fb_mobile_activate_app");

			Player.Scene.Pause(0.1f);

			Assert.Equal(before + 1, Facebook.Unity.FB.LoggedEvents.Count(e => e == "fb_mobile_activate_app"));
		}

		/// <summary>A logged exception is posted to the Loggly route and sent to GA as an exception hit.</summary>
		[Fact]
		public void ALoggedExceptionReachesLogglyAndGoogleAnalytics()
		{
			Player.Scene.Build("tournament");
			Engine.Run(3f);

			Debug.LogException(new System.InvalidOperationException("the pile is gone"));
			RunUntil(() => GameServer.PostedTo("/loggly/inputs/").Any(r => r.Body.Contains("the pile is gone")));

			var report = GameServer.PostedTo("/loggly/inputs/").Single(r => r.Body.Contains("the pile is gone"));
			Assert.Contains("\"errorClass\":\"InvalidOperationException\"", report.Body);
			Assert.Contains("unity_error", report.Path);
			Assert.Contains(GoogleAnalyticsV4.getInstance().Hits, h => h.kind == "exception" && h.parameters["description"] == "the pile is gone");
		}

		/// <summary>Bugsnag's session tab holds the session id, and its navigation tab the screens opened.</summary>
		[Fact]
		public void BugsnagKeepsTheSessionAndTheNavigation()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);

			Assert.Equal(MHSessionID.Get(), Bugsnag.Tabs["session"]["MHSessionID"]);
			Assert.Equal("MainMenuScreen", Bugsnag.Tabs["navigation"]["last_AttachNode"]);
		}

		/// <summary>The debug build's navigation view shows the stack, one text per screen.</summary>
		[Fact]
		public void TheNavigationViewShowsTheScreensOpen()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);

			var texts = Player.Scene.Find("DebugNavigation").GetComponentsInChildren<Text>().Select(t => t.text).ToList();
			Assert.Contains("Splash Screen Loader Screen", texts);
			Assert.Contains("Main Menu Screen", texts);
		}

		/// <summary>AppLovin starts with the app and preloads an interstitial; the splash waits for it, then ends.</summary>
		[Fact]
		public void AppLovinPreloadsAnInterstitialAndTheSplashEnds()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);

			Assert.Equal(new[] { "SetUnityAdListener DummyAppLovinListener", "InitializeSdk", "PreloadInterstitial" }, AppLovin.Calls.Take(3));
			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/VersusMainMenu(Clone)"));
		}

		/// <summary>The install referrer is read once, kept in installReferralKey, and its INSTALL event is sent
		/// to the cross-promo analytics.</summary>
		[Fact]
		public void TheInstallReferrerIsKeptAndSentToTheCrossPromoAnalytics()
		{
			Directory.CreateDirectory(dataDir);
			File.WriteAllText(Path.Combine(dataDir, "device.json"), "{\"com.jalbelio.installtracker.InstallReceiver.getRef\": \"b=banner7&v=2&p=MOBILE_INTERSTITIAL_START_APP&z=top&s_app=vs&t_app=solitaire\"}");
			Player.Scene.Build("versus");
			Engine.Run(31f); // the cross-promo events go out every Mhanalytics_send_interval seconds

			RunUntil(() => GameServer.Analytics.Any(a => (string)a["_project"] == "crossmobile"));

			Assert.Equal(1, PlayerPrefs.GetInt("installReferralKey"));
			var sent = GameServer.Analytics.Where(a => (string)a["_project"] == "crossmobile").SelectMany(a => a["e"]).Single();
			Assert.Equal("banner7", (string)sent["b"]);
		}
	}
}
