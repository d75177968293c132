using System;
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
	/// The ends of the tournament's rounds and tournaments,
	/// reached from a fresh start as a player reaches them: the FTUE page, the practice game left
	/// with close and Quit, AfterPractice's Start, the tree and the first round. A round ends by play (the round timer once
	/// the opponent is stuck, or the player's "I'm stuck"), by the debug menu's Game entries, or by the player's quit.
	/// </summary>
	public class TournamentRoundEndTests : World
	{
		const string Screens = "MHNavManager/CanvasScreen/";
		const string Modals = "MHNavManager/CanvasModal/";
		const string Game = Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Draw = Game + "/slot_deck_draw_1/DeckContainer/Draw/Deck_Draw";
		const string Results = Modals + "GameResults/modal_base(Clone)/Content/GameResults(Clone)";
		const string TreeTitle = Modals + "TournamentTree/modal_base(Clone)/Content/TournamentTreePrefab(Clone)/Ribbon(Clone)/BackgroundTournamentRed/TitleText";
		const string RibbonTitle = Modals + "StartRibbon/modal_base(Clone)/Content/StartRibbon(Clone)/StartRibbonElements/Title";
		const string Interstitial = Modals + "XPromoInterstitial/modal_base(Clone)/Content/XPromoInterstitialPrefab(Clone)";

		int roundsStarted;

		static void Tap(string path, float seconds = 1f)
		{
			Assert.True(Player.Scene.Tap(path), "no active " + path);
			Engine.Run(seconds);
		}

		static string Text(string path) { return Player.Scene.Find(path).GetComponent<Text>().text; }

		static int Score(string name) { return int.Parse(Text(Game + "/slot_text_score_area/ScoreTextContainer/" + name)); }

		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>Runs the game until the object shows (at most the given seconds).</summary>
		static void RunUntilShown(string path, float seconds = 60f)
		{
			for (float t = 0; t < seconds && Player.Scene.Find(path) == null; t += 0.25f) Engine.Run(0.25f);
			Assert.True(Player.Scene.Find(path) != null, "never shown: " + path);
		}

		/// <summary>Runs the game until the next round is dealt and started.</summary>
		void RunUntilTheNextRound()
		{
			int before = roundsStarted;
			for (int i = 0; i < 240 && roundsStarted == before; i++) Engine.Run(0.25f);
			Assert.True(roundsStarted > before, "no round started");
		}

		/// <summary>Fresh start with a fixed seed: the FTUE page, the practice game left, the dev tools placed in the scene as a
		/// dev places them (GameTester acts on the first game it sees), AfterPractice's Start; the first round is dealt and
		/// started.</summary>
		void StartTheFirstRound(Action placeDevTools = null)
		{
			Player.Scene.Build("tournament");
			UnityEngine.Random.InitState(11);
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => roundsStarted++);
			Engine.Run(8f);
			Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next", 8f);
			Tap(Screens + "GameModal/modal_base(Clone)/CloseButton/Button", 0f);
			Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton", 5f);
			if (placeDevTools != null) placeDevTools();
			Engine.Step();
			Tap(Modals + "AfterPractice/modal_base(Clone)/Content/AfterPracticePrefab(Clone)/Panel/StartButton", 0f);
			RunUntilTheNextRound();
		}

		/// <summary>The debug menu's entry (of its Game group unless another is named), from its swipe to its close.</summary>
		static void DebugGame(string entry, string group = "Game")
		{
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Tap("DebugMenu/Panel/Entries/" + group, 0f);
			Tap("DebugMenu/Panel/Entries/" + entry, 0f);
			Tap("DebugMenu/Panel/Back", 0f);
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
		}

		/// <summary>The player draws card after card (the auto end sends home what can go) until the "I'm stuck" button shows.</summary>
		static void DrawUntilStuck()
		{
			for (int i = 0; i < 200 && Player.Scene.Find("NewGameButton") == null; i++)
			{
				var top = Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Tap(top != null ? PathOf(top.transform) : Draw, 0.3f);
			}
			Assert.NotNull(Player.Scene.Find("NewGameButton"));
		}

		/// <summary>With AutoStopOpponent in the scene the opponent stops at the round's start and is stuck, so
		/// the round timer starts and counts down on the board; the player's draws send cards home by themselves (the auto
		/// end); when the timer runs out the round ends won, with the results.</summary>
		[Fact]
		public void WithTheOpponentStoppedTheRoundTimerRunsOutAndTheRoundIsWon()
		{
			StartTheFirstRound(() => new GameObject("AutoStopOpponent", typeof(AutoStopOpponent)));
			RunUntilShown(Game + "/slot_end_game_timer/EndGameTimer/Time", 30f);
			Assert.Matches(@"^[0-3]:[0-5]\d$", Text(Game + "/slot_end_game_timer/EndGameTimer/Time"));

			DrawUntilStuck();
			Assert.NotEmpty(Player.Scene.Find(Game + "/slot_foundation_user").GetComponentsInChildren<CardViewModel>());
			Assert.True(Score("TextPlayerScore") > 0);
			Assert.Equal(0, Score("TextOpponentScore"));

			RunUntilShown(Results, 200f);
			Assert.NotNull(Player.Scene.Find(Results + "/Ribbon/Ribbon(Clone)/BackgroundGameResultWin"));
		}

		/// <summary>With GameTester in the scene (its defaults) the opponent stops, the player's auto end is off (the
		/// draws send nothing home), and the round the debug menu's "End game" ends is a draw (its scores made even): the
		/// results say so and the round is dealt again against the same opponent.</summary>
		[Fact]
		public void GameTesterTurnsTheAutoEndOffAndMakesTheEndedRoundADrawThatIsReplayed()
		{
			StartTheFirstRound(() => Assert.True(Player.Scene.Add("GameTester"))); // the player's add, as the editor drops it
			string opponent = Text(Game + "/slot_player_names/PlayersNamesContainer/TextOpponentName");
			int score = Score("TextPlayerScore");
			DrawUntilStuck();
			Assert.Equal(score, Score("TextPlayerScore"));
			Assert.NotNull(Player.Scene.Find(Game + "/slot_end_game_timer/EndGameTimer/Time"));

			DebugGame("End game");
			RunUntilShown(Results);
			Assert.Equal(Text(Results + "/User/TotalScore"), Text(Results + "/Opponent/TotalScore"));
			RunUntilShown(RibbonTitle);
			Assert.Equal("Round 1", Text(RibbonTitle));
			RunUntilTheNextRound();
			Assert.Equal(opponent, Text(Game + "/slot_player_names/PlayersNamesContainer/TextOpponentName"));
		}

		/// <summary>GameTester in the scene set (as in its inspector) for the rigged deal only, with the opponent
		/// stopped: the tableau holds the nines to kings face up and the draw pile the rest; each card the player draws goes
		/// home by itself (the auto end), then the tableau's; all 52 home is a four kings win: the four kings, then the results.</summary>
		[Fact]
		public void OnTheRiggedDealThePlayersDrawsSendAllCardsHomeForAFourKingsWin()
		{
			StartTheFirstRound(() =>
			{
				var tester = new GameObject("GameTester").AddComponent<GameTester>();
				tester.disableAutoEndAtStart = false;
				tester.alwaysMakeDraw = false;
			});
			var tableau = Player.Scene.Find(Game + "/slot_tableau/GameboardPiles").GetComponentsInChildren<CardViewModel>().Select(c => c.GetCard()).ToList();
			Assert.Equal(20, tableau.Count);
			Assert.All(tableau, c => Assert.True(c.IsFaceUp()));

			var kings = Modals + "FourKingsAnimation/modal_base(Clone)/Content/4KingsAnimationModal(Clone)";
			for (int i = 0; i < 60 && Player.Scene.Find(kings) == null; i++)
			{
				var top = Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Tap(top != null ? PathOf(top.transform) : Draw, 0.5f);
			}
			RunUntilShown(kings, 30f);
			RunUntilShown(Results, 30f);
			Assert.Equal("GAME_END_4K_WIN", Text(Results + "/RibbonText"));
		}

		/// <summary>A won round (the debug menu's "Win game") shows the results, then the tree at round 2, where the
		/// player's win fills the piggy bank; the ribbon says "Round 2" and the next round is dealt.</summary>
		[Fact]
		public void AWonRoundFillsThePiggyBankAndTheTreeGoesOnToRoundTwo()
		{
			StartTheFirstRound();
			int piggy = PlayerPrefs.GetInt(PiggyBankPlayerPrefs.piggyBankQuantityKey);
			DebugGame("Win game");
			RunUntilShown(Results + "/Ribbon/Ribbon(Clone)/BackgroundGameResultWin", 5f);

			RunUntilShown(TreeTitle);
			Assert.Equal("Round 2", Text(TreeTitle));
			RunUntilShown(RibbonTitle);
			Assert.Equal("Round 2", Text(RibbonTitle));
			Assert.Equal(piggy + 1, PlayerPrefs.GetInt(PiggyBankPlayerPrefs.piggyBankQuantityKey));
			RunUntilTheNextRound();
		}

		/// <summary>The results follow from the scores and the cards sent: the opponent sending all 52 cards (the debug
		/// menu's "Lose game 4K") is a four kings loss.</summary>
		[Fact]
		public void TheOpponentsFiftyTwoCardsHomeAreAFourKingsLoss()
		{
			StartTheFirstRound();
			DebugGame("Lose game 4K");
			RunUntilShown(Results);
			Assert.Equal("GAME_END_4K_LOSE", Text(Results + "/RibbonText"));
			Assert.NotNull(Player.Scene.Find(Results + "/Ribbon/Ribbon(Clone)/BackgroundGameResultLose"));
		}

		/// <summary>A round won before the final, with an after-round interstitial campaign served, shows the interstitial
		/// after the results; its close goes on to the tree's round 2.</summary>
		[Fact]
		public void ARoundWonMidTournamentShowsTheAfterRoundInterstitial()
		{
			PlaceCampaigns("MOBILE_INTERSTITIAL_AFTER_ROUND", "MOBILE_INTERSTITIAL");
			StartTheFirstRound();
			DebugGame("Win game");
			RunUntilShown(Interstitial + "/BannerSlot/XPromoBannerBackground", 20f);
			Assert.Null(Player.Scene.Find(TreeTitle));

			Tap(Interstitial + "/CloseButton", 2f);
			RunUntilShown(TreeTitle);
			Assert.Equal("Round 2", Text(TreeTitle));
		}

		/// <summary>AdMob and FAN interstitial campaigns after the round: with no ad loaded neither can show, and the won
		/// round goes on from its results to the tree's round 2.</summary>
		[Fact]
		public void AdMobAndFanInterstitialsAfterTheRoundCannotShowAndTheTournamentGoesOn()
		{
			PlaceCampaigns("MOBILE_INTERSTITIAL_AFTER_ROUND", "MOBILE_ADMOB_INTERSTITIAL", "MOBILE_FAN_INTERSTITIAL");
			StartTheFirstRound();
			DebugGame("Win game");
			RunUntilShown(TreeTitle, 20f);
			Assert.Null(Player.Scene.Find(Modals + "XPromoInterstitial/modal_base(Clone)"));
			Assert.Equal("Round 2", Text(TreeTitle));
		}

		/// <summary>A campaign after the round with only a direct button, which is no interstitial: no interstitial opens,
		/// and the won round goes on to the tree's round 2.</summary>
		[Fact]
		public void ADirectButtonAfterTheRoundOpensNoInterstitialAndTheTournamentGoesOn()
		{
			PlaceCampaigns("MOBILE_INTERSTITIAL_AFTER_ROUND", "MOBILE_DIRECT_BUTTON");
			StartTheFirstRound();
			DebugGame("Win game");
			RunUntilShown(TreeTitle, 20f);
			Assert.Null(Player.Scene.Find(Modals + "XPromoInterstitial/modal_base(Clone)"));
			Assert.Equal("Round 2", Text(TreeTitle));
		}

		/// <summary>A lost round after the quests moved on (the debug menu's "Quests/Finish First Quest" in the round) opens
		/// the lose modal with the quests panel, the finished quest on it; the panel's close shows the cooldown's Start.</summary>
		[Fact]
		public void ALostRoundShowsTheQuestsPanelOnTheLoseModal()
		{
			StartTheFirstRound();
			DebugGame("Finish First Quest", "Quests");
			DebugGame("Lose game");
			const string Lose = Modals + "LeaderboardLose/modal_base(Clone)/Content/LeaderboardLoseModal(Clone)";
			RunUntilShown(Lose + "/slot_balance/BalanceHolderPrefab");
			Assert.Equal("Domination", Text(Lose + "/QuestsSlide/slot_quests_v2_prefab/MainPrefab/QuestsSlots/QuestV2Finished/Title"));
			Assert.Null(Player.Scene.Find(Lose + "/Reset/Slide2"));

			Tap(Lose + "/QuestsSlide/slot_quests_v2_prefab/MainPrefab/CloseButton");
			Assert.NotNull(Player.Scene.Find(Lose + "/Reset/Slide2/StartButton"));
		}

		/// <summary>A round given up (close, Quit) is a forfeit: no results, the tournament is left for the main menu.</summary>
		[Fact]
		public void AForfeitedRoundShowsNoResults()
		{
			StartTheFirstRound();
			ResultType? result = null;
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, e => result = e.gameResult.GetResult());
			Tap(Screens + "GameModal/modal_base(Clone)/CloseButton/Button");
			Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton", 0f);
			for (int i = 0; i < 40; i++)
			{
				Engine.Run(0.25f);
				Assert.Null(Player.Scene.Find(Results));
			}
			Assert.Equal(ResultType.Forfeit, result);
			Assert.NotNull(Player.Scene.Find(Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
		}

		/// <summary>The final won (three rounds as the debug menu's "Win game" ends them): the cup with the
		/// quests panel ("Big winner" done by the three wins), whose close goes on to the weekly leaderboard with the
		/// tournament's point posted to the server; its Play asks to rate us, whose two yeses open the store page once; then
		/// the next tournament's tree at round 1.</summary>
		[Fact]
		public void AfterTheWonTournamentsLeaderboardRateUsThenTheNextTournament()
		{
			StartTheFirstRound();
			for (int round = 1; round <= 3; round++)
			{
				if (round > 1) RunUntilTheNextRound();
				DebugGame("Win game");
			}
			const string Ldb = Modals + "LeaderboardWin/modal_base(Clone)/Content/LeaderboardWinModal(Clone)";
			const string Cup = Modals + "TournamentWinTransition/modal_base(Clone)";
			RunUntilShown(Cup + "/CloseButton/Button");
			Assert.Equal("Big winner", Player.Scene.Find(Cup + "/Content/TournamentWinTransitionPrefab(Clone)/QuestsHolder").GetComponentInChildren<Jalbelio.QuestsV2.QuestV2FinishedViewModel>().questTitle.text);
			Tap(Cup + "/CloseButton/Button");
			RunUntilShown(Ldb + "/PlayButton");
			Assert.Equal("1", Text(Ldb + "/RanksSlot/LeaderboardSlotsAndTimer/Elements/Row1/TournamentsNumber"));
			Assert.Contains(GameServer.PostedTo("/leaderboard/v1/Ranks"), r => r.Fields["points"] == "1");

			Tap(Ldb + "/PlayButton");
			const string RateUs = Modals + "RateUs/modal_base(Clone)/Content/RateUs(Clone)/Panel";
			Assert.Equal("Do you like Solitaire?", Text(RateUs + "/do_you_like_text"));
			Tap(RateUs + "/yes_button");
			Tap(RateUs + "/yes_button");
			Assert.Equal(new[] { ConfigManager.ConfigStore.GetFullStoreUrl() }, Application.OpenedUrls);
			Assert.True(RateHelper.WasRateModalShown());
			RunUntilShown(TreeTitle);
			Assert.Equal("Round 1", Text(TreeTitle));
		}

		/// <summary>With no Magic left (all used on the board) the player says "I'm stuck" while behind by 1 to 3 points:
		/// the round ends as a narrow loss and the narrow loss shop opens over the board.</summary>
		[Fact]
		public void StuckBehindByThreeOrLessWithNoMagicOpensTheNarrowLossShop()
		{
			StartTheFirstRound();
			while (PlayerPrefs.GetInt(MagicManager.magicQuantityKey) > 0) Tap(Game + "/board_powerup_magic/MagicButton/ButtonUseMagicGame", 1.5f);
			DrawUntilStuck();
			for (int i = 0; i < 1200 && !(Score("TextOpponentScore") - Score("TextPlayerScore") is int behind && behind >= 1 && behind <= 3); i++) Engine.Run(0.25f);

			Tap("NewGameButton", 2f);
			Assert.NotNull(Player.Scene.Find(Screens + "NarrowLossShop/modal_base(Clone)/Content/NarrowLossShop(Clone)/BuyButton"));
		}

		/// <summary>The tournament's events play their clips: the start ribbon's countdown, and a won round's results.</summary>
		[Fact]
		public void TheRibbonAndAWonRoundsResultsPlayTheirClips()
		{
			StartTheFirstRound();
			Func<string[]> clips = () => UnityEngine.Object.FindObjectOfType<SoundManager>().GetComponents<AudioSource>().SelectMany(a => a.oneShots).Select(c => c.name).ToArray();
			Assert.Equal(new[] { "321 numbers", "321 numbers", "321 numbers", "321_go" }, clips().Where(c => c.StartsWith("321")));
			int before = clips().Length;

			DebugGame("Win game");
			Engine.Run(2f);
			Assert.Equal(new[] { "end_round_animation_in", "win" }, clips().Skip(before).Take(2));
		}

		/// <summary>The opponent scores first; the player's draws send cards home (the auto end) until the player leads,
		/// and the board says so.</summary>
		[Fact]
		public void TakingTheLeadShowsItsBoardMessage()
		{
			StartTheFirstRound();
			const string Message = Game + "/board_message_spawner/MessageSpawner/BoardMessage/Text";
			for (int i = 0; i < 200 && Player.Scene.Find(Message) == null; i++)
			{
				var top = Player.Scene.Find(Draw).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Tap(top != null ? PathOf(top.transform) : Draw, 0.3f);
			}
			Assert.Equal("BOARD_MESSAGE_TAKE_THE_LEAD", Text(Message));
			Assert.True(Score("TextPlayerScore") > Score("TextOpponentScore"));
		}

		/// <summary>While the player is idle the opponent draws ahead by the module's advance_points: the board hears it is
		/// behind, and glows red as the opponent scores.</summary>
		[Fact]
		public void FallingBehindTheOpponentMakesTheBoardGlowRed()
		{
			StartTheFirstRound();
			bool behind = false;
			EventBus.Instance.AddListener<BoardChannel.AnimateBeingBehind>(this, e => behind = e.shouldAnimate);
			var glow = Player.Scene.Find(Game + "/BeingBehind/RedGlow").GetComponent<DG.Tweening.DOTweenAnimation>();
			for (int i = 0; i < 3600 && !(behind && glow.tween.IsPlaying()); i++) Engine.Run(Engine.TimeStep);

			Assert.True(behind, Score("TextOpponentScore") + " vs " + Score("TextPlayerScore"));
			Assert.True(glow.tween.IsPlaying());
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.loop && s.clip.name == "magic_attract_animation");
			Assert.True(Score("TextOpponentScore") - Score("TextPlayerScore") >= 6);
		}

		/// <summary>A card the opponent takes back out of a foundation that it leaves empty hides that suit's card on the
		/// opponent's board.</summary>
		[Fact]
		public void AnOpponentFoundationLeftEmptyHidesItsCard()
		{
			StartTheFirstRound();
			var opponent = Player.Scene.Find(Game).GetComponentInChildren<SolitaireBoardOpponentViewModel>();
			var board = opponent.getModel();
			FoundationPileModel home = null;
			for (int i = 0; i < 3600 && home == null; i++)
			{
				Engine.Run(Engine.TimeStep);
				home = board.pileFoundations.Values.FirstOrDefault(p => p.cards.Count == 1);
			}
			Card ace = home.GetLastCard();
			Assert.True(opponent.suitFoundations[ace.Suit].GetFirstCardView().gameObject.activeSelf);

			board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(ace, home, board.pilesTableau[0], BoardChannel.MoveCardSource.CONTROLLER));

			Assert.Empty(home.cards);
			Assert.False(opponent.suitFoundations[ace.Suit].GetFirstCardView().gameObject.activeSelf);
		}

		/// <summary>In the player's first games, a tapped card that cannot move gets a marker with the card it waits for;
		/// the board never holds more than two.</summary>
		[Fact]
		public void TheFirstGamesShowAtMostTwoHintMarkers()
		{
			StartTheFirstRound();
			const string Hints = Game + "/card_hint_manager/CardHintManager";
			int most = 0;
			for (int pile = 1; pile <= 7; pile++)
			{
				var last = Player.Scene.Find(Game + "/slot_tableau/GameboardPiles/Pile" + pile).GetComponentsInChildren<CardViewModel>().Last();
				Tap(PathOf(last.transform), 0.2f);
				most = Math.Max(most, Player.Scene.Find(Hints).transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
			}
			Assert.Equal(2, most);
		}
	}
}
