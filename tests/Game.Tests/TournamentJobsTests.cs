using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tournament jobs reached the way a player reaches them: the practice game,
	/// left from its close button, then the main menu on the next start.
	/// </summary>
	public class TournamentJobsTests : World
	{
		const string Screens = "MHNavManager/CanvasScreen/";
		const string Game = Screens + "GameModal/modal_base(Clone)";
		const string Board = Game + "/Content/GameModal(Clone)";
		const string QuitButton = "MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton";
		const string Tree = "MHNavManager/CanvasModal/TournamentTree/modal_base(Clone)/Content/TournamentTreePrefab(Clone)/TourneyTree";

		/// <summary>Once the practice game is over, AfterPractice shows the reward and its balance, pays
		/// ftue_finished_reward Magic and sets the FTUE to step 2.</summary>
		[Fact]
		public void AfterThePracticeGameTheRewardModalOpensAndFtueGoesToStep2()
		{
			// Magic is read before leaving, since leaving the practice pays the reward.
			int magicAtStart = PlayThePracticeGameAndLeaveIt(restart: false, beforeLeaving: () => PlayerPrefs.GetInt("ppKeyMagicQuantity"));

			var afterPractice = Player.Scene.Find("MHNavManager/CanvasModal/AfterPractice/modal_base(Clone)/Content/AfterPracticePrefab(Clone)");
			Assert.NotNull(afterPractice);
			// The reward comes from the FTUE module's setting, so the test follows any change of
			// its value.
			int reward = ModulesTests.Module<FtueMHModule>().ftue_finished_reward.AsInt;
			Assert.Equal("You get " + reward + " Magic", afterPractice.transform.Find("Panel/MainText").GetComponent<UnityEngine.UI.Text>().text);
			Assert.NotNull(afterPractice.transform.Find("slot_balance").GetComponentInChildren<BalanceHolder>());
			Assert.NotNull(afterPractice.transform.Find("Panel/StartButton"));
			Assert.True(reward > 0);
			Assert.Equal(magicAtStart + reward, PlayerPrefs.GetInt("ppKeyMagicQuantity"));
			Assert.Equal(2, PlayerPrefs.GetInt("ftue_4_val_main"));
		}

		/// <summary>The practice won a second time once its reward was received (the debug menu's "Win game" twice) shows
		/// the after-practice dummy, which goes on to the main menu.</summary>
		[Fact]
		public void ThePracticeWonAgainAfterItsRewardGoesOnToTheMainMenu()
		{
			Start("tournament", 3f);
			Assert.True(Player.Scene.Tap("Next"));
			Engine.Run(8f);
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			// Game opens the debug submenu. The second Win game comes after the first one's reward
			// has been received.
			foreach (var entry in new[] { "Game", "Win game", "Win game" })
				Assert.True(Player.Scene.Tap("DebugMenu/Panel/Entries/" + entry));
			Engine.Run(6f);

			Assert.NotNull(Player.Scene.Find(Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
		}

		/// <summary>Play on the main menu starts a normal tournament and shows its tree, 8 players in round 1.</summary>
		[Fact]
		public void MainMenuPlayStartsATournamentAndShowsItsTree()
		{
			PlayThePracticeGameAndLeaveIt(restart: true);
			TournamentType? started = null;
			// Nullable, so a tournament that never started stays null and fails the check.
			EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, e => started = e.type);

			Assert.True(Player.Scene.Tap(Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
			Engine.Run(3f);

			Assert.Equal(TournamentType.Normal, started);
			var round1 = Player.Scene.Find(Tree + "/Round1");
			Assert.NotNull(round1);
			var slots = round1.GetComponentsInChildren<TreeAvatarSlotHandler>();
			Assert.Equal(8, slots.Length);
			Assert.All(slots, s => Assert.True(s.HasAvatarAndHasPlayerAttached));
			// Exactly one of the 8 slots holds the local player.
			Assert.Single(slots, s => s.GetAvatarView().GetModel().isLocalPlayer);
		}

		/// <summary>In a tournament round, close, then Quit on the QuitScreen, ends the round and goes back to the menu.</summary>
		[Fact]
		public void QuittingATournamentRoundGoesBackToTheMainMenu()
		{
			StartTheFirstRound();

			Assert.True(Player.Scene.Tap(Game + "/CloseButton/Button"));
			Engine.Run(1f);
			Assert.True(Player.Scene.Tap(QuitButton));
			Engine.Run(5f);

			Assert.Null(Player.Scene.Find(Board));
			Assert.NotNull(Player.Scene.Find(Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
		}

		/// <summary>The player goes through the deck twice, says "I'm stuck" (New Game); the round ends
		/// and GameResults shows both players' names and scores.</summary>
		[Fact]
		public void ARoundThatEndsShowsTheGameResults()
		{
			StartTheFirstRound();

			string drawPile = Board + "/slot_deck_draw_1/DeckContainer/Draw/Deck_Draw";
			// Draws for up to 100 taps until the stuck prompt appears. An empty pile is tapped on
			// itself to turn the Discard over.
			for (int i = 0; i < 100 && Player.Scene.Find("NewGameButton") == null; i++)
			{
				var top = Player.Scene.Find(drawPile).GetComponentsInChildren<CardViewModel>().LastOrDefault();
				Assert.True(Player.Scene.Tap(top != null ? drawPile + "/" + top.name : drawPile));
				Engine.Run(0.4f);
			}
			Assert.True(Player.Scene.Tap("NewGameButton"));
			GameObject results = null;
			// Polls for up to 80 × 0.5 = 40 s while the round ends.
			for (int i = 0; i < 80 && results == null; i++)
			{
				Engine.Run(0.5f);
				results = Player.Scene.Find("MHNavManager/CanvasModal/GameResults/modal_base(Clone)/Content/GameResults(Clone)");
			}
			Assert.NotNull(results);
			Assert.Equal("ANONYMOUS_PLAYER_NAME", results.transform.Find("User/Name").GetComponent<UnityEngine.UI.Text>().text);
			string opponent = results.transform.Find("Opponent/Name").GetComponent<UnityEngine.UI.Text>().text;
			Assert.NotEqual("", opponent);
			// The ribbon text names the opponent shown in the results.
			Assert.Contains(opponent, results.transform.Find("RibbonText").GetComponent<UnityEngine.UI.Text>().text);
		}

		/// <summary>Second start, main menu, Play: the tree runs, then the first round is dealt.</summary>
		void StartTheFirstRound()
		{
			PlayThePracticeGameAndLeaveIt(restart: true);
			Assert.True(Player.Scene.Tap(Screens + "MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
			// 15 s covers the tree's run and the first round's deal.
			Engine.Run(15f);
			Assert.NotNull(Player.Scene.Find(Board + "/slot_tableau/GameboardPiles"));
		}

		/// <summary>Fresh start: splash, the FTUE page, the practice game, left with close and Quit; then, if asked,
		/// the app is opened again on the same data (the main menu).</summary>
		int PlayThePracticeGameAndLeaveIt(bool restart, System.Func<int> beforeLeaving = null)
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasModal/FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			// Called before close and Quit, so it sees the state before the practice's end pays
			// anything.
			int seen = beforeLeaving != null ? beforeLeaving() : 0;
			Assert.True(Player.Scene.Tap(Game + "/CloseButton/Button"));
			Assert.True(Player.Scene.Tap(QuitButton));
			Engine.Run(5f);
			// Restarts on the same data: the FTUE is done, so the app opens on the main menu.
			if (restart) Restart("tournament");
			return seen;
		}
	}
}
