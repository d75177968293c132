using System.Linq;
using System.Reflection;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tournament's screens that open from its start once their prefabs are in: the tree's avatars and
	/// flags, the weekly reward, the cooldown's lose modal and its tokens, the quests modal, badge
	/// and panels, the in-game tutorial, the avatar flights, the win sequence and the four
	/// kings.
	/// </summary>
	public class TournamentScreensTests : World
	{
		const string Screens = "MHNavManager/CanvasScreen/";
		const string Modals = "MHNavManager/CanvasModal/";
		const string Play = Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play";
		const string Tree = Modals + "TournamentTree/modal_base(Clone)/Content/TournamentTreePrefab(Clone)";

		/// <summary>The tree shows the 7 opponents drawn from the roster, each with its name, its photo and its
		/// country's flag, both loaded from the images by path.</summary>
		[Fact]
		public void TheTreeShowsSevenOpponentsWithTheirNamesPhotosAndFlags()
		{
			ToTheMainMenu();
			Assert.True(Player.Scene.Tap(Play));
			var opponents = new System.Collections.Generic.List<AvatarView>();
			// Up to 40 polls of 0.25 s, 10 s in all. Only avatars with a model, not the player's
			// own, and with an active flag are counted.
			for (int i = 0; i < 40 && opponents.Count < 7; i++)
			{
				Engine.Run(0.25f); // the tree shows its avatars one by one, each after its own loading time
				var round1 = Player.Scene.Find(Tree + "/TourneyTree/Round1");
				if (round1 != null) opponents = round1.GetComponentsInChildren<AvatarView>().Where(a => a.GetModel() != null && !a.GetModel().isLocalPlayer && a.transform.Find("FlagMask").gameObject.activeSelf).ToList();
			}
			Assert.Equal(7, opponents.Count);
			Assert.All(opponents, a =>
			{
				Assert.Equal("Avatar " + a.GetModel().GetFirstName(), a.name);
				// The sprite's name is the path it was loaded from.
				Assert.Equal("Images/opponents_avatar/" + a.GetModel().GetFacebookId(), a.transform.Find("PhotoMask/PhotoImage").GetComponent<Image>().sprite.name);
				Assert.Equal("Images/flags/flag_" + a.GetModel().GetCountry(), a.transform.Find("FlagMask/Flag").GetComponent<RawImage>().texture.name);
			});
		}

		/// <summary>The week ended with the player first (a won tournament's point), the server's reward table paying 5 Magic:
		/// the start stops at the reward modal with its magic balance; Get pays the 5 Magic, counted up on that balance, and the
		/// start goes on to the main menu; the next start pays it no more.</summary>
		[Fact]
		public void APendingWeeklyRewardIsPaidBeforeTheMainMenu()
		{
			ToTheMainMenu(() =>
			{
				// A won tournament gives the week's point before the week ends. The reward table
				// then pays 5 to the first place.
				EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true));
				Engine.Run(1f);
				GameServer.EndLeaderboardVersion("solitaire", "global_weekly"); // the week ends
				Place("leaderboard-rewards.json", "{\"global_weekly\": [5, 3, 1]}");
			});
			const string Reward = Modals + "LeaderboardReward/modal_base(Clone)/Content/LeaderboardRewardModal(Clone)";
			int magic = PlayerPrefs.GetInt(MagicManager.magicQuantityKey);
			// The main menu stays hidden while the reward modal shows.
			Assert.Null(Player.Scene.Find(Play));
			// The ribbon's text starts with the reward amount.
			Assert.StartsWith("5 ", Text(Reward + "/RewardRibbon/Text"));
			// The balance shows the amount held before Get.
			Assert.Equal(magic.ToString(), Text(Reward + "/slot_balance/BalanceHolderPrefab/MagicBalance/Amount"));

			Assert.True(Player.Scene.Tap(Reward + "/GetButton"));
			Engine.Run(3f);

			Assert.Equal(magic + 5, PlayerPrefs.GetInt(MagicManager.magicQuantityKey));
			Assert.NotNull(Player.Scene.Find(Play));
			// The last version's reward drops to 0, so the restart below pays nothing.
			Assert.Equal(0, ModulesTests.Provided<Jalbelio.Leaderboard.LeaderboardBase>().GetLastVersionRewardQuantity(Jalbelio.Leaderboard.LeaderboardTypes.Types.GLOBAL_WEEKLY));

			Restart("tournament"); // the reward was paid: the next start goes straight to the main menu
			Assert.Null(Player.Scene.Find(Reward));
			Assert.NotNull(Player.Scene.Find(Play));
			Assert.Equal(magic + 5, PlayerPrefs.GetInt(MagicManager.magicQuantityKey));
		}

		const string Lose = Modals + "LeaderboardLose/modal_base(Clone)/Content/LeaderboardLoseModal(Clone)";

		/// <summary>During the cooldown a lost tournament leaves, Play opens the lose modal with the player's rank and the
		/// countdown; Start there takes 1 Magic and opens the tree.</summary>
		[Fact]
		public void PlayDuringTheCooldownOpensTheLoseModalWhereOneMagicStartsATournament()
		{
			ToTheMainMenu(AfterALostTournament);
			int magic = PlayerPrefs.GetInt(MagicManager.magicQuantityKey);
			Assert.True(Player.Scene.Tap(Play));
			Engine.Run(3f);

			// The cooldown stamped just before the restart reads from 0:14:00 to 0:15:59 at this
			// point.
			Assert.Matches(@"^0:1[45]:\d\d$", Text(Lose + "/Reset/Slide2/TimeToNext/CooldownText"));
			Assert.Equal("1", Text(Lose + "/RanksSlot/LeaderboardSlotsAndTimer/Elements/Row1/RankNumber"));
			// Only the regular start slide shows.
			Assert.Null(Player.Scene.Find(Lose + "/Reset/Slide2TWNCD"));
			Assert.Null(Player.Scene.Find(Tree));

			Assert.True(Player.Scene.Tap(Lose + "/Reset/Slide2/StartButton"));
			Engine.Run(3f);
			Assert.Equal(magic - 1, PlayerPrefs.GetInt(MagicManager.magicQuantityKey));
			Assert.NotNull(Player.Scene.Find(Tree + "/TourneyTree"));
		}

		/// <summary>With a free-tournament token the lose modal shows it on its balance, and Start spends the token
		/// instead of Magic.</summary>
		[Fact]
		public void AFreeTournamentTokenShowsOnTheLoseModalAndSkipsTheCooldown()
		{
			ToTheMainMenu(() =>
			{
				AfterALostTournament();
				// The token is saved with the lost tournament's data in the same step before the
				// restart.
				MHPlayerPrefs.SetPref(PrefType.INT, TournamentWithoutCooldownManager.freeTournamentsQuantityKey, 1);
			});
			int magic = PlayerPrefs.GetInt(MagicManager.magicQuantityKey);
			Assert.True(Player.Scene.Tap(Play));
			Engine.Run(3f);

			Assert.Equal("1", Text(Lose + "/slot_balance/BalanceHolderPrefab/TournamentsNoCooldownBalance/Amount"));
			Assert.True(Player.Scene.Tap(Lose + "/Reset/Slide2/StartButton"));
			Engine.Run(3f);

			// The token is spent and Magic is untouched.
			Assert.Equal(0, PlayerPrefs.GetInt(TournamentWithoutCooldownManager.freeTournamentsQuantityKey));
			Assert.Equal(magic, PlayerPrefs.GetInt(MagicManager.magicQuantityKey));
			Assert.NotNull(Player.Scene.Find(Tree + "/TourneyTree"));
		}

		/// <summary>The main menu's quests button shows how many quests wait (the two given at install); it opens
		/// the quests modal, whose tiles mark them seen. A finished quest (as the debug menu's "Finish First Quest" makes
		/// it) shows on the badge again; opening the modal claims it and pays its reward.</summary>
		[Fact]
		public void TheQuestsButtonCountsTheWaitingQuestsAndItsModalPaysAFinishedOne()
		{
			ToTheMainMenu();
			Jalbelio.QuestsV2.QuestManager quests = null;
			// Captures the QuestManager instance as it is provided.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager>>(this, e => quests = e.instance);
			const string Button = Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/quests_button/QuestsV2Btn";
			const string QuestsModal = Screens + "QuestsV2/modal_base(Clone)";
			const string Tiles = QuestsModal + "/Content/QuestsV2ViewModal(Clone)/slot_quests_v2_prefab/MainPrefab/QuestsSlots";
			Assert.Equal("2", Text(Button + "/Notification/Quantity"));

			Assert.True(Player.Scene.Tap(Button));
			Engine.Run(2f);
			var tiles = Player.Scene.Find(Tiles).GetComponentsInChildren<Jalbelio.QuestsV2.QuestV2NewViewModel>();
			// The tiles list the accepted quests' titles in the same order.
			Assert.Equal(quests.GetAllQuests().Where(q => q.acceptedAtTimestamp > 0).Select(q => q.title), tiles.Select(t => t.questTitle.text));
			Assert.True(Player.Scene.Tap(QuestsModal + "/CloseButton/Button"));
			Engine.Run(2f);
			// The badge goes once the tiles have been seen.
			Assert.Null(Player.Scene.Find(Button + "/Notification"));

			var finished = quests.GetOpenQuests()[0];
			// Finishes the quest directly, as the debug entry does.
			quests.FinishQuest(finished.id);
			Engine.Run(1f);
			Assert.Equal("1", Text(Button + "/Notification/Quantity"));
			int diamonds = PlayerPrefs.GetInt(Jalbelio.Diamonds.DiamondsManager.diamondsQuantityKey);
			Assert.True(Player.Scene.Tap(Button));
			Engine.Run(2f);
			Assert.Equal(finished.title, Player.Scene.Find(Tiles).GetComponentInChildren<Jalbelio.QuestsV2.QuestV2FinishedViewModel>().questTitle.text);
			Assert.Equal(diamonds + finished.rewardValue, PlayerPrefs.GetInt(Jalbelio.Diamonds.DiamondsManager.diamondsQuantityKey));
		}

		/// <summary>With quests on, the tournament's tree is the one with the piggy bank and quests panels: after the
		/// practice game, the first tree shows the balances and the quests given at install.</summary>
		[Fact]
		public void TheTreeShowsTheBalanceAndTheQuestsPanel()
		{
			PlayThePracticeGame();
			Assert.True(Player.Scene.Tap(Modals + "AfterPractice/modal_base(Clone)/Content/AfterPracticePrefab(Clone)/Panel/StartButton"));
			Engine.Run(3f);

			var tree = Player.Scene.Find(Tree);
			Assert.IsType<TreeViewModelPiggyBankAndQuests>(tree.GetComponent<TreeViewModel>());
			Assert.Equal(PlayerPrefs.GetInt(MagicManager.magicQuantityKey).ToString(), Text(Tree + "/slot_balance/BalanceHolderPrefab/MagicBalance/Amount"));
			Assert.Equal(2, Player.Scene.Find(Tree + "/slot_quests_v2_prefab/MainPrefab/QuestsSlots").GetComponentsInChildren<Jalbelio.QuestsV2.QuestV2NewViewModel>().Length);
		}

		/// <summary>In the practice game, once the player has gone through the deck, a tutorial bubble points at the
		/// magic button, with the tap hand and its clicker over it, and the manager logs its steps ("TBM : ..."); tapping
		/// the clicker casts the magic and the bubble goes.</summary>
		[Fact]
		public void ThePracticeGameShowsATutorialBubbleAfterTheFirstTripThroughTheDeck()
		{
			var logged = new System.Collections.Generic.List<string>();
			LogCallback log = (text, stack, type) => logged.Add(text);
			Application.logMessageReceived += log;
			Start("tournament");
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			const string Tutorial = Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)/TutorialBubbleManager";
			string drawPile = Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)/slot_deck_draw_1/DeckContainer/Draw/Deck_Draw";
			CardViewModel top;
			// The deck has been gone through once the empty pile is tapped. The bubble must not
			// show before that.
			do
			{
				Assert.Null(Player.Scene.Find(Tutorial + "/MagicTutorialBubbleSlot/TutorialBubble"));
				top = Player.Scene.Find(drawPile).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Assert.True(Player.Scene.Tap(top != null ? drawPile + "/" + top.name : drawPile));
				Engine.Run(0.6f);
			} while (top != null);

			Assert.Equal(Language.Get("FTUE_USE_MAGIC"), Text(Tutorial + "/MagicTutorialBubbleSlot/TutorialBubble/Text"));
			// Unhooked before the check so later logs do not add to the list.
			Application.logMessageReceived -= log;
			Assert.Contains(logged, l => l.EndsWith("<TBM : ShowTutorialBubble FTUE_USE_MAGIC>"));
			Engine.Run(1.5f); // the tap hand shows after its delay
			Assert.NotNull(Player.Scene.Find(Tutorial + "/AnimationContainer/TapHintAnimation"));
			int magic = PlayerPrefs.GetInt(MagicManager.magicQuantityKey);
			Assert.True(Player.Scene.Tap(Tutorial + "/AnimationContainer/DummyClicker"));
			Engine.Run(1f);
			Assert.Null(Player.Scene.Find(Tutorial + "/MagicTutorialBubbleSlot/TutorialBubble"));
			Assert.Equal(magic - 1, PlayerPrefs.GetInt(MagicManager.magicQuantityKey));
		}

		/// <summary>In the practice game the player follows the hints (the hint button, then a tap on what it shows) until
		/// one moves a king with cards on it: no kings tutorial starts, and the tap hand shows on the king as on any hint.</summary>
		[Fact]
		public void AHintOnAKingWithCardsOnItShowsTheTapHandAndNoKingsTutorial()
		{
			IEventBus board = null;
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => board = e.boardBus);
			Start("tournament");
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			const string Game = Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)";
			const string Tutorial = Game + "/TutorialBubbleManager";
			GameObject hinted = null;
			board.AddListener<BoardChannel.HintAnimationStart>(this, e => hinted = e.animatedObject);
			// Only a hint that animates a king ends the search.
			System.Func<bool> king = () => hinted != null && hinted.GetComponent<CardViewModel>() is CardViewModel card && card.GetCard().Value == CardValue.KING;
			for (int i = 0; i < 30 && !king(); i++)
			{
				// Tapping the hinted object makes the hinted move.
				if (hinted != null) UnityEngine.EventSystems.Tap.Send(hinted);
				Engine.Run(1f);
				Assert.True(Player.Scene.Tap(Game + "/board_powerup_hint/ButtonHint"));
				Engine.Run(2.5f);
			}
			Assert.True(king());
			// Up to 12 polls of 0.25 s, 3 s in all.
			for (int i = 0; i < 12 && Player.Scene.Find(Tutorial + "/AnimationContainer/TapHintAnimation") == null; i++) Engine.Run(0.25f);

			Assert.NotNull(Player.Scene.Find(Tutorial + "/AnimationContainer/TapHintAnimation"));
			Assert.Null(Player.Scene.Find(Tutorial + "/KingsToEmptyPilesBubbleSlot/TutorialBubble"));
		}

		/// <summary>The player's avatar flies from the tree into the start ribbon (Tree→Start), from the ribbon onto the
		/// board's canvas (Start→Game), and the board's own avatars show in their slots.</summary>
		[Fact]
		public void ThePlayersAvatarFliesFromTheTreeToTheRibbonAndOntoTheBoard()
		{
			ToTheMainMenu();
			Assert.True(Player.Scene.Tap(Play));
			const string UserSlot = Modals + "StartRibbon/modal_base(Clone)/Content/StartRibbon(Clone)/StartRibbonElements/UserAvatar";
			AvatarView flown = null;
			bool onTheBoardCanvas = false;
			for (int i = 0; i < 80 && !onTheBoardCanvas; i++)
			{
				Engine.Run(0.25f);
				var slot = Player.Scene.Find(UserSlot);
				if (slot != null && flown == null) flown = slot.GetComponentInChildren<AvatarView>();
				// The flight is over once the avatar's parent is the screen canvas.
				onTheBoardCanvas = flown != null && flown.transform.parent == Player.Scene.Find("MHNavManager/CanvasScreen").transform;
			}
			Assert.True(flown.GetModel().isLocalPlayer);
			Assert.True(onTheBoardCanvas);
			Engine.Run(1.5f);
			var boardAvatar = Player.Scene.Find(Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)/slot_user_avatar").GetComponentInChildren<AvatarView>();
			Assert.True(boardAvatar.GetModel().isLocalPlayer);
		}

		/// <summary>Winning the final (three rounds won as the debug menu's "Game/Win game" ends them, until the
		/// wins arrive by play) runs the tree's end, the cup screen the player's avatar flies into, then the weekly
		/// leaderboard with the player's own row, its timer and Play, which starts the next tournament from the win.</summary>
		[Fact]
		public void WinningTheFinalShowsTheCupThenTheLeaderboardWithThePlayersRow()
		{
			ToTheMainMenu();
			var debug = WinDebugFunctions();
			Assert.True(Player.Scene.Tap(Play));
			for (int round = 1; round <= 3; round++) PlayUntilTheRoundStartsAndWinIt(debug);
			const string Cup = Modals + "TournamentWinTransition/modal_base(Clone)/Content/TournamentWinTransitionPrefab(Clone)";
			const string Ldb = Modals + "LeaderboardWin/modal_base(Clone)/Content/LeaderboardWinModal(Clone)";
			AvatarView flown = null;
			for (int i = 0; i < 60 && flown == null; i++)
			{
				Engine.Run(0.25f);
				var cup = Player.Scene.Find(Cup);
				flown = cup == null ? null : cup.GetComponentInChildren<AvatarView>();
			}

			Assert.True(flown.GetModel().isLocalPlayer);
			Engine.Run(1f);
			Assert.Contains("CupIN", Player.Scene.Find(Cup).GetComponent<Animator>().triggersSet);
			Assert.True(Player.Scene.Tap(Modals + "TournamentWinTransition/modal_base(Clone)/CloseButton/Button"));
			for (int i = 0; i < 40 && Player.Scene.Find(Ldb + "/PlayButton") == null; i++) Engine.Run(0.25f);

			var row = Player.Scene.Find(Ldb + "/RanksSlot/LeaderboardSlotsAndTimer/Elements/Row1");
			Assert.Equal(Language.Get("ANONYMOUS_PLAYER_NAME"), row.transform.Find("UserName").GetComponent<Text>().text);
			Assert.Equal("1", row.transform.Find("TournamentsNumber").GetComponent<Text>().text);
			Assert.Equal("RowBackgroundUser", row.GetComponent<Image>().sprite.name);
			Assert.Matches(@"^\d+d \d+h$", Text(Ldb + "/Reset/TimerSlot/TimerWin/DaysHoursMinsSecs"));
			TournamentStartOrigin? origin = null;
			EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, e => origin = e.origin);
			Assert.True(Player.Scene.Tap(Ldb + "/PlayButton"));
			Engine.Run(1f);
			Assert.Equal(TournamentStartOrigin.TournamentWin, origin);
			Assert.Null(Player.Scene.Find(Ldb));
		}

		/// <summary>A round won by sending all 52 cards (the debug menu's "Game/Win game 4K" sends them, until such wins
		/// arrive by play) plays the four-kings animation with the 52 3D cards; a tap on its overlay doubles its speed;
		/// then the round's results.</summary>
		[Fact]
		public void ARoundWonWithAllFiftyTwoCardsPlaysTheFourKingsThenTheResults()
		{
			ToTheMainMenu();
			var debug = WinDebugFunctions();
			Assert.True(Player.Scene.Tap(Play));
			PlayUntilTheRoundStartsAndWinIt(debug, "Game/Win game 4K");
			const string FourKings = Modals + "FourKingsAnimation/modal_base(Clone)";
			// Up to 240 polls of 0.5 s, 120 s in all, until the first 3D card exists.
			for (int i = 0; i < 240 && Object.FindObjectsOfType<Jalbelio.CardAnimations.Card3D>().Length == 0; i++) Engine.Run(0.5f);

			Assert.NotNull(Player.Scene.Find(FourKings + "/Content/4KingsAnimationModal(Clone)"));
			var cards = Object.FindObjectsOfType<Jalbelio.CardAnimations.Card3D>();
			// 52 distinct names is one of each card.
			Assert.Equal(52, cards.Select(c => c.name).Distinct().Count());
			Assert.Contains(cards, c => c.name == "KING SPADE");
			Assert.True(Player.Scene.Tap(FourKings + "/Overlay/Fullscreen"));
			var player = Player.Scene.Find(FourKings + "/Content/4KingsAnimationModal(Clone)/Card3DAnimationPlayer").GetComponent<Jalbelio.CardAnimations.Card3DAnimationPlayer>();
			// The overlay tap doubles every tween's time scale.
			Assert.All(player.animationTweens, t => Assert.Equal(2f, t.timeScale));
			// The results are found by their bare name.
			for (int i = 0; i < 20 && Player.Scene.Find("GameResults(Clone)") == null; i++) Engine.Run(0.5f);

			Assert.NotNull(Player.Scene.Find(Modals + "GameResults/modal_base(Clone)/Content/GameResults(Clone)"));
			Assert.Null(Player.Scene.Find(FourKings));
		}

		/// <summary>The debug menu's game functions (DebugGameInstant.cs), as a debug build's scene holds them.</summary>
		System.Collections.Generic.Dictionary<string, UnityEngine.Events.UnityAction> WinDebugFunctions()
		{
			var debug = new System.Collections.Generic.Dictionary<string, UnityEngine.Events.UnityAction>();
			// The listener goes in before the component is added, so the functions the new
			// component announces are captured in the dictionary.
			EventBus.Instance.AddListener<Jalbelio.Events.DebugChannel.AddDebugFunction>(this, e => debug[e.name] = e.function);
			new GameObject("DebugGameInstant").AddComponent<DebugGameInstantSolitaire>();
			return debug;
		}

		/// <summary>Waits for the next round to start (tree, ribbon, deal), then wins it with the debug menu's "Game/Win game".</summary>
		void PlayUntilTheRoundStartsAndWinIt(System.Collections.Generic.Dictionary<string, UnityEngine.Events.UnityAction> debug, string win = "Game/Win game")
		{
			bool started = false;
			EventBus.EventDelegate<GameChannel.StartGame> atStart = e => started = true;
			EventBus.Instance.AddListener(this, atStart);
			for (int i = 0; i < 120 && !started; i++) Engine.Run(0.5f);
			// The listener is removed so each round waits on a StartGame of its own.
			EventBus.Instance.RemoveListener(this, atStart);
			Assert.True(started);
			debug[win]();
		}

		/// <summary>What a lost tournament saves: the cooldown started now, a second tournament played.</summary>
		static void AfterALostTournament()
		{
			// The cooldown starts at this moment.
			MHPlayerPrefs.SetPref(PrefType.INT, "ppKeyTournamentCooldownTimeStarted", DateTimeUtil.GetUnixTimestamp());
			// The played count is keyed on the session id.
			MHPlayerPrefs.SetPref(PrefType.INT, MHSessionID.Get() + "_tournamentsPlayed", 2);
		}

		static string Text(string path)
		{
			return Player.Scene.Find(path).GetComponent<Text>().text;
		}

		/// <summary>The practice game played, then the app opened again on the same data, at the main menu.</summary>
		void ToTheMainMenu(System.Action beforeRestart = null)
		{
			PlayThePracticeGame();
			// Runs between the practice game and the restart, so the restarted app reads what it
			// saves.
			if (beforeRestart != null) beforeRestart();
			Restart("tournament");
		}

		/// <summary>Fresh start: the FTUE page, the practice game left with close and Quit.</summary>
		static void PlayThePracticeGame()
		{
			Start("tournament");
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap(Screens + "GameModal/modal_base(Clone)/CloseButton/Button"));
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton"));
			Engine.Run(5f);
		}
	}
}
