using System;
using System.IO;
using System.Linq;
using Area730.Notifications;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.QuestsV2;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The jobs that rest on the game's servers, with the content a user places in
	/// the server stand-in's folder ($GAME_DATA_DIR/server/) and what it keeps between starts.
	/// </summary>
	public class ServerJobsTests : World
	{
		const string Modals = "MHNavManager/CanvasModal/";
		const string Interstitial = Modals + "XPromoInterstitial/modal_base(Clone)/Content/XPromoInterstitialPrefab(Clone)";
		const string Nag = Modals + "NaggingScreen/modal_base(Clone)/Content/NaggingScreen(Clone)";
		const string InGameBanner = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)/BannerArea/GameBanner/BannerSlot";
		const string NewerVersion = "{\"update_fields\": {\"latestAppVersion\": \"1.3.0\"}, \"config_fields\": {\"sessionsAvailable\": \"3\", \"isEnabled\": \"1\"}}";

		/// <summary>One campaign of the cross-promo file: a banner of that type on that placement, with its image.</summary>
		void PlaceCampaign(string type, string placement, string zones = "")
		{
			// The image goes under cdn/, where the campaign's short path "banners/towers.png" is
			// read from.
			Place("cdn/banners/towers.png", "PNG");
			// With no zones given the version's list is empty; a zone passed as JSON goes into it.
			Place("xpromo/CrossFetch", "{\"banners\": [{\"slug\": \"towers\", \"type\": \"" + type + "\", \"chance\": 1, \"url\": \"https://example.com/towers\"," +
				" \"placeholders\": [\"" + placement + "\"], \"conditions\": {\"AND\": [{\"param\": \"is_jalbelio\", \"op\": \"=\", \"val\": \"1\"}]}," +
				" \"versions\": [{\"slug\": \"v1\", \"image\": {\"short\": \"banners/towers.png\", \"size\": {\"width\": 640, \"height\": 100}}, \"packages\": {}, \"zones\": [" + zones + "]}]}]}");
		}

		/// <summary>A newer version file on the content server opens the nag; its button opens the store page.</summary>
		[Fact]
		public void ANewerVersionFileOpensTheNagWhoseButtonOpensTheStore()
		{
			Place("cdn/nagging/config.json", NewerVersion);
			Player.Scene.Build("tournament");
			Engine.Run(3f);

			// Tapped at once: the three seconds are enough for the nag to open.
			Assert.True(Player.Scene.Tap(Nag + "/Button"));

			// Exactly one URL, the store page's.
			Assert.Equal(new[] { ConfigManager.ConfigStore.GetFullStoreUrl() }, Application.OpenedUrls);
		}

		/// <summary>A campaign for the single player's in-game banner fills its cross-promo slot.</summary>
		[Fact]
		public void ACampaignFileFillsTheInGameBannerSlot()
		{
			PlaceCampaign("MOBILE_BANNER", "MOBILE_BANNER_IN_GAME_ROUND_SP");
			Player.Scene.Build("singleplayer");
			Engine.Run(6f);

			Assert.NotNull(Player.Scene.Find(InGameBanner + "/XPromoBannerBackground"));
		}

		/// <summary>An interstitial before the nag shows its banner; its close goes on to the next queued screen, the nag.</summary>
		[Fact]
		public void TheInterstitialBeforeTheNagClosesIntoTheNag()
		{
			PlaceCampaign("MOBILE_INTERSTITIAL", "MOBILE_INTERSTITIAL_BEFORE_NAGGING");
			Place("cdn/nagging/config.json", NewerVersion);
			Player.Scene.Build("tournament");
			Engine.Run(3f);
			Assert.NotNull(Player.Scene.Find(Interstitial + "/BannerSlot/XPromoBannerBackground"));
			// The nag waits in the queue while the interstitial is up.
			Assert.Null(Player.Scene.Find(Nag));

			Assert.True(Player.Scene.Tap(Interstitial + "/CloseButton"));
			Engine.Run(1f);

			Assert.Null(Player.Scene.Find(Interstitial));
			Assert.NotNull(Player.Scene.Find(Nag));
		}

		/// <summary>A tap on the banner opens its URL; its close zone takes the banner out of the slot.</summary>
		[Fact]
		public void ABannerTapOpensItsUrlAndItsCloseDetachesIt()
		{
			PlaceCampaign("MOBILE_BANNER", "MOBILE_BANNER_IN_GAME_ROUND_SP",
				"{\"name\": \"close\", \"type\": \"close_button\", \"close_modal\": 1, \"position\": {\"top\": 0, \"left\": 600}, \"size\": {\"width\": 40, \"height\": 40}}");
			Player.Scene.Build("singleplayer");
			Engine.Run(6f);

			Assert.True(Player.Scene.Tap(InGameBanner + "/XPromoBannerBackground"));
			// The URL opens on the tap itself, with no wait.
			Assert.Equal(new[] { "https://example.com/towers" }, Application.OpenedUrls);

			Assert.True(Player.Scene.Tap(InGameBanner + "/XPromoBannerBackground/XPromoBannerCloseButton"));
			Engine.Run(0.5f);
			// The slot has no child left: the banner was taken out, not hidden.
			Assert.Equal(0, Player.Scene.Find(InGameBanner).transform.childCount);
		}

		/// <summary>The start keeps the login hour and schedules the leaderboard-reset notification once the first ranks are in;
		/// with the logins kept at a usual hour (12 hours from the week's reset, 00:00 UTC), the next start sets it at that hour.</summary>
		[Fact]
		public void TheFirstRanksScheduleTheLeaderboardResetNotification()
		{
			Player.Scene.Build("tournament");
			Engine.Run(1f);

			// Logins are kept as seconds into the day, by the hour: a start at 14:xx stores 50400.
			Assert.Equal(new[] { DateTime.Now.Hour * 3600 }, (int[])MHPlayerPrefs.GetPrefArray(PrefType.INT_ARRAY, "ppKeyLastLoginTimes"));
			Assert.Contains(AndroidNotifications.Scheduled, n => n.id == 4 && n.title == "DAILY_LDB_RESET_NOTIFICATION_TITLE");

			// The local hour of UTC midnight plus 12, wrapped: at UTC+2, midnight is 02:00 and the
			// usual hour 14.
			int usual = (DateTime.UtcNow.Date.ToLocalTime().Hour + 12) % 24;
			// Three logins at that hour make it the usual one for the next start.
			MHPlayerPrefs.SetPref(PrefType.INT_ARRAY, "ppKeyLastLoginTimes", new[] { usual * 3600, usual * 3600, usual * 3600 });
			Restart("tournament", 1f);

			// A fire time just before the hour, e.g. 13:59:59, reads as 14 once a minute is added.
			Assert.Equal(usual, AndroidNotifications.Scheduled.Single(n => n.id == 4).fireTime.ToLocalTime().AddMinutes(1).Hour); // whole seconds: a moment before
		}

		/// <summary>The quests accepted after the practice game are still accepted on the next start.</summary>
		[Fact]
		public void QuestsAcceptedAfterThePracticeGameAreKeptForTheNextStart()
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/CloseButton/Button"));
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton"));
			// Closing the round and quitting from its quit screen ends the practice game; three
			// seconds for the quests to be accepted.
			Engine.Run(3f);
			// Sorted ids, so the order the quests are kept in doesn't matter.
			var accepted = ModulesTests.Provided<QuestManager>().GetAcceptedQuests().Select(q => q.id).OrderBy(id => id).ToList();
			Assert.Equal(2, accepted.Count);

			Restart("tournament");

			Assert.Equal(accepted, ModulesTests.Provided<QuestManager>().GetAcceptedQuests().Select(q => q.id).OrderBy(id => id).ToList());
		}

		/// <summary>A won tournament posts its weekly point and the ranks come back with it, on this start and the next.</summary>
		[Fact]
		public void AWonTournamentsPointIsInTheWeeklyRanksNowAndOnTheNextStart()
		{
			Player.Scene.Build("tournament");
			Engine.Run(3f);

			// true: the tournament ended won.
			EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true));
			Engine.Run(1f);
			// One won tournament is one weekly point.
			Assert.Equal(1, ModulesTests.Provided<LeaderboardBase>().GetLatestRank(LeaderboardTypes.Types.GLOBAL_WEEKLY).GetCurrentVersionPoints());

			Restart("tournament");

			Assert.Equal(1, ModulesTests.Provided<LeaderboardBase>().GetLatestRank(LeaderboardTypes.Types.GLOBAL_WEEKLY).GetCurrentVersionPoints());
		}
	}
}
