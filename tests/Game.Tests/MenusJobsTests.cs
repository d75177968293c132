using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Tower;
using Jalbelio.VersusSolitaire;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The menus and small screens, opened from each flavour's start with the player's
	/// taps; a screen the game opens only after a win or from its debug menu is opened the way that code opens it.
	/// </summary>
	public class MenusJobsTests : World
	{
		const string Modals = "MHNavManager/CanvasModal/";
		const string Bar = Modals + "slot_menu_bar/MenuBar(Clone)";
		const string Settings = Modals + "SettingsMenu/modal_base(Clone)/Content/SettingsModal(Clone)";
		const string TowerProfile = Modals + "ProfileMenu/modal_base(Clone)/Content/ProfileMenu(Clone)";

		/// <summary>
		/// Asserts the target was active, naming the path if not, then runs the given seconds so
		/// the screen it opens or closes has settled before the next find.
		/// </summary>
		static void Tap(string path, float seconds = 1f)
		{
			Assert.True(Player.Scene.Tap(path), "no active " + path);
			Engine.Run(seconds);
		}

		static string Text(string path) { return Player.Scene.Find(path).GetComponent<Text>().text; }

		/// <summary>
		/// Path of a prefab in a canvas layer's slot, e.g. ("Modal", "StatisticsMenu",
		/// "StatisticsModal") gives
		/// "MHNavManager/CanvasModal/StatisticsMenu/modal_base(Clone)/Content/StatisticsModal(Clone)".
		/// </summary>
		static string Content(string layer, string slot, string prefab) { return "MHNavManager/Canvas" + layer + "/" + slot + "/modal_base(Clone)/Content/" + prefab + "(Clone)"; }

		static void OpenSettings()
		{
			Start("singleplayer");
			// The new-game button opens the bar's context menu, where Settings sits; a tenth of a
			// second is enough for it to show.
			Tap(Bar + "/NewGameMenuButton", 0.1f);
			Tap(Bar + "/ContextMenu/SettingsButton");
		}

		/// <summary>SP menu bar, Settings: the auto-win switch flips the saved setting both ways.</summary>
		[Fact]
		public void SettingsAutoWinSwitchFlipsTheSavedSetting()
		{
			OpenSettings();
			// Auto-win starts on, so the first tap turns it off.
			Assert.True(Player.Scene.Find(Settings + "/AutoWinToggle").GetComponent<Toggle>().isOn);

			Tap(Settings + "/AutoWinToggle");
			// Each read passes the opposite of the expected value as its default, so a missing key
			// fails instead of passing.
			Assert.False((bool)MHPlayerPrefs.GetPref(PrefType.BOOL, "user_auto_win_setting", true));

			Tap(Settings + "/AutoWinToggle");
			Assert.True((bool)MHPlayerPrefs.GetPref(PrefType.BOOL, "user_auto_win_setting", false));
		}

		/// <summary>Settings, Statistics: the game on the board counts as played, none won, no best yet; close.</summary>
		[Fact]
		public void StatisticsShowTheGamesPlayed()
		{
			OpenSettings();
			Tap(Settings + "/StatisticsButton");

			string stats = Content("Modal", "StatisticsMenu", "StatisticsModal");
			// The game dealt at start counts as played; with no win there is no best time, shown
			// as "-".
			Assert.Equal("1", Text(stats + "/GamesPlayed"));
			Assert.Equal("0", Text(stats + "/GamesWon"));
			Assert.Equal("-", Text(stats + "/BestTime"));

			Tap(Modals + "StatisticsMenu/modal_base(Clone)/CloseButton/Button");
			Assert.Null(Player.Scene.Find(stats));
			// Statistics opened over Settings, so closing it leaves Settings open.
			Assert.NotNull(Player.Scene.Find(Settings));
		}

		/// <summary>Settings, Score rules: the single player scoring module's values.</summary>
		[Fact]
		public void ScoreRulesShowTheScoringModulesValues()
		{
			OpenSettings();
			Tap(Settings + "/ScoreRulesButton");

			string rules = Content("Modal", "ScoreRulesMenu", "ScoreRulesModal");
			// Values and label names pair in order.
			Assert.Equal(new[] { "+10", "-15", "+2", "+500", "+300" },
				new[] { "BonusCard", "PenaltyCard", "BonusTime", "BonusNoUndo", "BonusNoWrong" }.Select(t => Text(rules + "/" + t)));
			Assert.Equal("Time bonus for a win within 10 minutes", Text(rules + "/ExplainTime"));
		}

		/// <summary>Tower: profile, Scoring: the tower scoring module's values in their texts.</summary>
		[Fact]
		public void TowerScoringShowsTheTowerScoreModulesValues()
		{
			Start("tower");
			Tap("ProfileButton");
			Tap(TowerProfile + "/ScoringButton");

			string rules = Content("Modal", "ScoreRulesMenu", "ScoreRulesModal");
			Assert.Equal("10 points for each card sent to a foundation", Text(rules + "/SendToFoundation"));
			Assert.Equal("Multiplier +1 every 3 floors", Text(rules + "/Multiplier"));
		}

		/// <summary>Profile, Leaderboard: the day's leaderboard with the player's row and the time left; close.</summary>
		[Fact]
		public void TowerProfileLeaderboardShowsTheDailyRanks()
		{
			Start("tower");
			Tap("ProfileButton");
			// A longer wait than the other taps, for the ranks to come in.
			Tap(TowerProfile + "/LeaderboardButton", 2f);

			string ldb = Content("Modal", "TowerLeaderboard", "TowerLeaderboardModal");
			Assert.Equal("TOWER_LDB_TITLE_DAILY", Text(ldb + "/Title"));
			// Only checked for text: the time left depends on the clock.
			Assert.NotEqual("", Text(ldb + "/Timer/DaysHoursMinsSecs"));
			Assert.Equal("1", Text(ldb + "/Ranks/Ranks/ElementsTopFour/Row0/Rank"));
			Assert.Equal("ANONYMOUS_PLAYER_NAME", Text(ldb + "/Ranks/Ranks/ElementsTopFour/Row0/Name"));

			Tap(Modals + "TowerLeaderboard/modal_base(Clone)/CloseButton/Button");
			Assert.Null(Player.Scene.Find(ldb));
		}

		/// <summary>First of the day's leaderboard, the Hall of Fame modal (opened as the debug menu's "LDB Hall of
		/// Fame" does, through the last-result toast) shows the result; Play pays its Magic.</summary>
		[Fact]
		public void HallOfFameModalShowsTheResultAndPlayPaysTheMagic()
		{
			Start("tower");
			// Read before the modal so the five Magic paid by Play are told apart from the
			// starting amount.
			int magic = PlayerPrefs.GetInt("ppKeyMagicQuantity");

			Player.Scene.Find("MHNavManager").GetComponentInChildren<GameTower>().AttachLeaderboardLastResult(true, true);
			Engine.Run(1f);

			string hof = Content("Modal", "NewLeaderboardMenu", "NewLeaderboardMenuModal");
			Assert.Equal("Rank 1 with 9999 points: on to the Hall of Fame, 5 Magic", Text(hof + "/RewardText"));
			Tap(hof + "/PlayButton", 3f);
			Assert.Null(Player.Scene.Find(hof));
			Assert.Equal(magic + 5, PlayerPrefs.GetInt("ppKeyMagicQuantity"));
		}

		/// <summary>The new-game menu the tower registers but never opens, opened as a node is opened: two buttons.</summary>
		[Fact]
		public void NewGameMenuOpenedByHandShowsContinueAndQuit()
		{
			Start("tower");
			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.NewGameMenuScreen(Manager.ScreenType.Modal)));
			Engine.Run(1f);

			var menu = Player.Scene.Find(Content("Modal", "NewGameMenu", "NewGameMenuModal"));
			// Exactly these two buttons, in this order.
			Assert.Equal(new[] { "ContinueButton", "QuitButton" }, menu.GetComponentsInChildren<Button>().Select(b => b.name));
			Tap(Content("Modal", "NewGameMenu", "NewGameMenuModal") + "/ContinueButton");
			Assert.Null(Player.Scene.Find(Content("Modal", "NewGameMenu", "NewGameMenuModal")));
		}

		/// <summary>The tower round's close button opens the quit menu; No keeps the app, Yes quits it.</summary>
		[Fact]
		public void ClosingTheTowerRoundOpensTheQuitMenuAndYesQuits()
		{
			Start("tower");
			string close = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/CloseButton/Button";
			// The quit menu sits on the Popup canvas, not the Modal one.
			string quitMenu = Content("Popup", "QuitMenu", "QuitMenuModal");

			Tap(close);
			Tap(quitMenu + "/NoButton");
			Assert.Null(Player.Scene.Find(quitMenu));
			// No must leave the quit request unset; only Yes sets it.
			Assert.False(Application.QuitRequested);

			Tap(close);
			Tap(quitMenu + "/YesButton");
			Assert.True(Application.QuitRequested);
		}

		/// <summary>After a won game the rate-us modal (opened as the game end flow and the debug menu's "Open RateUs"
		/// open it): Yes ("like it"), then Yes ("rate") opens the store page; it is marked as shown.</summary>
		[Fact]
		public void RateUsYesThenYesOpensTheStorePage()
		{
			Start("singleplayer");
			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.RateUsScreen(Manager.ScreenType.Popup), true));
			Engine.Run(1f);

			string panel = Content("Popup", "RateUs", "RateUs") + "/Panel";
			Assert.Equal("Do you like Solitaire?", Text(panel + "/do_you_like_text"));
			// Marked as shown as soon as it opens, before any answer; the default false makes a
			// missing key fail.
			Assert.True((bool)MHPlayerPrefs.GetPref(PrefType.BOOL, "alreadyShownRateModalPrefsKey", false));

			Tap(panel + "/yes_button");
			Assert.Equal("Please rate Solitaire", Text(panel + "/please_rate_text"));
			Tap(panel + "/yes_button");
			// Exactly one URL was opened, the store's.
			Assert.Equal(new[] { ConfigManager.ConfigStore.GetFullStoreUrl() }, Application.OpenedUrls);
			Assert.Null(Player.Scene.Find(panel));
		}

		/// <summary>Once the FTUE is over the main menu's Extras button opens its panel with the Facebook login.</summary>
		[Fact]
		public void MainMenuExtrasOpensItsPanelWithTheFacebookLogin()
		{
			Start("tournament");
			Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next", 8f);
			Tap("MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/CloseButton/Button", 0f);
			Tap("QuitButton", 5f);
			// The restart reads the finished FTUE, so the main menu comes up with Extras
			// available.
			Restart("tournament");

			string extras = Content("Screen", "MainMenu", "MainMenuPrefab") + "/extras_button/ExtrasBtn";
			// The panel exists only while open: absent before the first tap and after the second.
			Assert.Null(Player.Scene.Find(extras + "/Extras"));
			Tap(extras);
			Assert.NotNull(Player.Scene.Find(extras + "/Extras/facebook_button_login/FacebookLogin"));
			Tap(extras);
			Assert.Null(Player.Scene.Find(extras + "/Extras"));
		}

		/// <summary>The splash shows the build's version label.</summary>
		[Fact]
		public void TheSplashShowsTheVersionLabel()
		{
			// Only half a second, so the splash is still up.
			Start("singleplayer", 0.5f);

			string label = Text(Content("Screen", "SplashScreenLoader", "SplashScreenLoader") + "/Version");
			// The leading space: the label holds other text before the version.
			Assert.Contains(" " + ConfigManager.ConfigVersion.GetFullVersion() + " - MHModuleBundle:singleplayer", label);
		}

		/// <summary>Versus, the start ribbon's Quit opens the versus quit screen; Quit ends the tournament and goes
		/// back to the main menu. The winner modal (the node TournamentWinMetaScreen opens once a tournament has its
		/// winner) shows in its slot and closes.</summary>
		[Fact]
		public void VersusQuitGoesBackToTheMainMenuAndTheWinnerModalCloses()
		{
			Start("versus", 3f);
			Tap("PlayButton", 4f);
			Tap(Content("Modal", "VersusStartRibbon", "VersusStartGameModal") + "/QuitButton/QuitButton");
			Tap(Content("Modal", "QuitScreen", "QuitScreenModal") + "/QuitButton", 4f);

			Assert.NotNull(Player.Scene.Find(Content("Screen", "MainMenu", "VersusMainMenu") + "/PlayButton"));

			Tap("PlayButton", 4f);
			// Errors from the steps before are cleared so the check below covers only the winner
			// modal.
			Engine.LoggedErrors.Clear();
			EventBus.Instance.Publish(new NavigationChannel.Open(new VersusNavigationChannel.WinLocalTournamentScreen(Manager.ScreenType.Modal)));
			Engine.Run(1f);
			var slot = Player.Scene.Find(Modals + "WinLocalTournament");
			Assert.NotNull(slot);
			// After one second the slot is there but empty: the modal opened and closed in it.
			Assert.Equal(0, slot.transform.childCount);
			Assert.Empty(Engine.LoggedErrors);
		}
	}
}
