using System.IO;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.SinglePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The ends of the single player and versus games, reached from
	/// each flavour's start with the player's taps. A single player game is won on the rigged deal of the game's dev
	/// setting (GameSinglePlayer.useTestDeal: the high cards face up on the tableau): the player draws a card and the auto
	/// win sends every card home. A versus tournament is won 3-0 through its debug console.
	/// </summary>
	public class SinglePlayerAndVersusEndTests : World
	{
		const string Screens = "MHNavManager/CanvasScreen/";
		const string Modals = "MHNavManager/CanvasModal/";
		const string Game = Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Draw = Game + "/Deck/DeckContainer/Draw/Deck_Draw";
		const string Bar = Modals + "slot_menu_bar/MenuBar(Clone)";
		const string Results = Modals + "GameResults/modal_base(Clone)/Content/GameResults(Clone)";
		const string RateUs = Screens + "RateUs/modal_base(Clone)/Content/RateUs(Clone)/Panel";
		const string Banner = Game + "/BannerArea/GameBanner/BannerSlot";
		const string VersusMenu = Screens + "MainMenu/modal_base(Clone)/Content/VersusMainMenu(Clone)";
		const string Ribbon = Modals + "VersusStartRibbon/modal_base(Clone)/Content/VersusStartGameModal(Clone)";
		const string Console = "DebugConsoleVersus/DebugMenu(Clone)";

		/// <summary>
		/// Builds the full path from the root, so Tap can reach one particular card found by
		/// component.
		/// </summary>
		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		static void Tap(string path, float seconds = 1f)
		{
			// The message names the path whose tap found nothing active.
			Assert.True(Player.Scene.Tap(path), "no active " + path);
			Engine.Run(seconds);
		}

		static string Text(string path) { return Player.Scene.Find(path).GetComponent<Text>().text; }

		/// <summary>The clips the sound manager played, in order.</summary>
		static string[] Clips() { return Object.FindObjectOfType<SoundManager>().GetComponents<AudioSource>().SelectMany(a => a.oneShots).Select(c => c.name).ToArray(); }

		/// <summary>Single player on the rigged deal, its game screen dealt.</summary>
		void StartSinglePlayerOnTheRiggedDeal()
		{
			Player.Scene.Build("singleplayer");
			// Added before Engine.Run so useTestDeal is set when the game view attaches, before
			// the deal. Other views attach too, hence the null check.
			EventBus.Instance.AddListener<SlotChannel.AfterAttach>(this, e => {
				var game = e.parentView.GetComponent<GameSinglePlayer>();
				if (game != null) game.useTestDeal = true;
			});
			Engine.Run(6f);
		}

		/// <summary>The player draws a card: with no face down card left on the tableau, the auto win sends every card home
		/// and the game stops won.</summary>
		static void DrawAndLetTheAutoWinEndTheGame()
		{
			// The last CardViewModel under Draw is the pile's top card.
			Tap(PathOf(Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>().Last().transform), 16f);
		}

		static void WinAVersusTournament()
		{
			Tap("PlayButton", 4f);
			Tap(Ribbon + "/TopRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton", 0f);
			Tap(Ribbon + "/BottomRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton", 3f);
			Assert.True(Player.Scene.Swipe(Console, 100, 0));
			// Two added wins for the bottom player, then End game decides the third round, making
			// 3-0.
			Tap(Console + "/Panel/Entries/Wins +1 Bottom", 0f);
			Tap(Console + "/Panel/Entries/Wins +1 Bottom", 0f);
			Tap(Console + "/Panel/Entries/End game", 6f); // both players stuck: the round goes to the better score
		}

		/// <summary>A won single player game ends in the four kings, then the results with the game's score and
		/// time, then the rate us question; after it the next game is dealt, its score back at 0.</summary>
		[Fact]
		public void ASinglePlayerWinShowsTheFourKingsTheResultsThenRateUs()
		{
			StartSinglePlayerOnTheRiggedDeal();
			DrawAndLetTheAutoWinEndTheGame();
			Assert.NotNull(Player.Scene.Find(Screens + "FourKingsAnimation/modal_base(Clone)/Content/4KingsAnimationModal(Clone)"));

			Engine.Run(6f);
			// The cards score is 520, plus fixed bonuses of 500 and 300. The total adds the time
			// bonus, e.g. 520 + 500 + 300 + 200 = 1520.
			Assert.Equal(Language.Get("GAME_END_4K_WIN"), Text(Results + "/RibbonText"));
			Assert.Equal(new[] { "520", "500", "300" }, new[] { "CardsScore", "UndoBonus", "WrongBonus" }.Select(t => Text(Results + "/" + t)));
			Assert.Equal(520 + 500 + 300 + int.Parse(Text(Results + "/TimeBonus")), int.Parse(Text(Results + "/TotalScore")));
			// The rigged win takes under a minute, so the time reads 00:ss.
			Assert.Matches("^00:[0-9]{2}$", Text(Results + "/Time"));

			// The results stay up about 3 s before the rate us question replaces them.
			Engine.Run(3f);
			Assert.Null(Player.Scene.Find(Results));
			Assert.Equal("Do you like Solitaire?", Text(RateUs + "/do_you_like_text"));

			Tap(RateUs + "/no_button", 6f);
			Assert.Equal("0", Text(Bar + "/ScoreArea/ScoreTextContainer/Score"));
			Assert.NotEmpty(Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>());
		}

		/// <summary>The first win is the best yet: its score and time are saved as the bests and announced as new
		/// highscores (the tracking's "New best" events).</summary>
		[Fact]
		public void AWinSavesItsScoreAndTimeAsTheBestsAndAnnouncesThem()
		{
			StartSinglePlayerOnTheRiggedDeal();
			DrawAndLetTheAutoWinEndTheGame();
			Engine.Run(6f);

			// Best keys are prefixed by the session id. The default 0 would fail against any real
			// score.
			string session = MHSessionID.Get();
			Assert.Equal(int.Parse(Text(Results + "/TotalScore")), (int)MHPlayerPrefs.GetPref(PrefType.INT, session + "_ppKeyBestScore", 0));
			Assert.Equal(Text(Results + "/Time"), SinglePlayerStatsManager.SecondsToNiceTime((int)MHPlayerPrefs.GetPref(PrefType.INT, session + "_ppKeyBestTime", 0)));
			// Order matters: the best time is announced before the best score.
			Assert.Equal(new[] { "New best time", "New best score" }, GoogleAnalyticsV4.getInstance().Hits
				.Where(h => h.kind == "event" && h.parameters["action"] == "Bonus").Select(h => h.parameters["label"]));
		}

		/// <summary>After a win and the next game's deal, Settings, Statistics counts the win and shows its bests.</summary>
		[Fact]
		public void TheStatisticsCountTheWinAndShowItsBests()
		{
			StartSinglePlayerOnTheRiggedDeal();
			DrawAndLetTheAutoWinEndTheGame();
			Engine.Run(6f);
			// Score and time are read now, while the results modal is still open.
			string score = Text(Results + "/TotalScore"), time = Text(Results + "/Time");
			Engine.Run(3f);
			Tap(RateUs + "/no_button", 6f);

			Tap(Bar + "/NewGameMenuButton", 0.1f);
			Tap(Bar + "/ContextMenu/SettingsButton");
			Tap(Modals + "SettingsMenu/modal_base(Clone)/Content/SettingsModal(Clone)/StatisticsButton");

			string stats = Modals + "StatisticsMenu/modal_base(Clone)/Content/StatisticsModal(Clone)";
			// GamesPlayed is 2: the won game plus the next one dealt after rate us.
			Assert.Equal(new[] { "1", "2", score, time }, new[] { "GamesWon", "GamesPlayed", "BestScore", "BestTime" }.Select(t => Text(stats + "/" + t)));
		}

		/// <summary>A versus tournament won 3-0 opens the winner modal (WinLocalTournament) and ends at the main menu,
		/// the game and its boards gone; Play continues with a new tournament, whose Quit (start ribbon, quit screen)
		/// leaves again for the main menu without a board left behind.</summary>
		[Fact]
		public void AVersusTournamentWonThreeNilEndsAtTheMainMenuToPlayAgainOrQuit()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			bool winnerShown = false;
			// Added before the win so the auto-open is caught. The |= keeps the flag true once the
			// winner screen has opened.
			EventBus.Instance.AddListener<Jalbelio.Navigation.NavigationChannel.AutoOpen>(this, e => winnerShown |= e.screen is Jalbelio.VersusSolitaire.VersusNavigationChannel.WinLocalTournamentScreen);

			WinAVersusTournament();

			Assert.True(winnerShown);
			// No child under GameModal means no board was left behind.
			Assert.Equal(0, Player.Scene.Find(Screens + "GameModal").transform.childCount);
			Assert.NotNull(Player.Scene.Find(VersusMenu + "/PlayButton"));

			Tap("PlayButton", 4f);
			Assert.Equal("Round 1", Text(Ribbon + "/BottomRibbon/VersusStartGamePlayerRibbon/Container/Background/RIbbon/RibbonText"));

			Tap(Ribbon + "/QuitButton/QuitButton");
			Tap(Modals + "QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/QuitButton", 4f);
			Assert.Equal(0, Player.Scene.Find(Screens + "GameModal").transform.childCount);
			Assert.NotNull(Player.Scene.Find(VersusMenu + "/PlayButton"));
		}

		/// <summary>A campaign for the single player's in-game banner fills the banner slot while the game is played;
		/// the game's end releases it.</summary>
		[Fact]
		public void TheInGameBannerShowsDuringTheGameAndGoesAtItsEnd()
		{
			PlaceCampaigns("MOBILE_BANNER_IN_GAME_ROUND_SP", "MOBILE_BANNER");
			StartSinglePlayerOnTheRiggedDeal();
			Assert.NotNull(Player.Scene.Find(Banner + "/XPromoBannerBackground"));

			DrawAndLetTheAutoWinEndTheGame();

			Assert.Equal(0, Player.Scene.Find(Banner).transform.childCount);
		}

		/// <summary>AdMob and FAN interstitial campaigns at the app's start: with no ad loaded both report they can't
		/// show, no interstitial opens, and the game starts and plays.</summary>
		[Fact]
		public void AdMobAndFanInterstitialsCannotShowAndTheGameStarts()
		{
			PlaceCampaigns("MOBILE_INTERSTITIAL_START_APP", "MOBILE_ADMOB_INTERSTITIAL", "MOBILE_FAN_INTERSTITIAL");
			Player.Scene.Build("singleplayer");
			Engine.Run(6f);

			Assert.Null(Player.Scene.Find(Modals + "XPromoInterstitial/modal_base(Clone)"));
			// The top Draw card reaching the Discard shows that taps get through and no
			// interstitial covers the game.
			var top = Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>().Last();
			Tap(PathOf(top.transform));
			Assert.Contains(top, Player.Scene.Find(Game + "/Deck/DeckContainer/Discard/Deck_Discard").GetComponentsInChildren<CardViewModel>());
		}

		/// <summary>Versus events play their clips: the shop's cancelled purchase, its free coins and its close, the
		/// start ribbon, and a card drawn in the game.</summary>
		[Fact]
		public void VersusShopTournamentAndGameEventsPlayTheirClips()
		{
			MHPlayerPrefs.SetPref(PrefType.INT, "ppKeyCoinsQuantity", 5);
			Player.Scene.Build("versus");
			Engine.Run(3f);
			string shop = Modals + "DefaultMagicShop/modal_base(Clone)/";
			string products = shop + "Content/DefaultMagicShop(Clone)/Products/ShopProductsListViewPrefab/";
			Tap("PlayButton", 2f);

			Tap(products + "ShopProductPrefab/Button", 2f);
			Tap(products + "DailyFreePrefab/Button", 2f);
			Tap(shop + "CloseButton/Button", 2f);
			// Clips accumulate in play order: the cancelled purchase, the free coins, the close.
			Assert.Equal(new[] { "error", "magic_goes_in_inventory", "button_push" }, Clips());

			Tap("PlayButton", 4f);
			// Last, since the shop's clips are still in the list.
			Assert.Equal("end_round_animation_in", Clips().Last());
			Tap(Ribbon + "/TopRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton", 0f);
			Tap(Ribbon + "/BottomRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton", 3f);
			string bottomDraw = Screens + "GameModal/modal_base(Clone)/Content/GameVersus(Clone)/BottomBoard/SolitaireBoardBottom/Deck/DeckContainerBottom/Draw/Deck_Draw";
			Tap(PathOf(Player.Scene.Find(bottomDraw).GetComponentsInChildren<CardViewModel>().Last().transform));
			Assert.Equal("draw_card", Clips().Last());
		}
	}
}
