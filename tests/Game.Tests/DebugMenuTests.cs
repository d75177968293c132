using System.Collections.Generic;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The debug menu of a debug build and the animation test scene.</summary>
	public class DebugMenuTests : World
	{
		const string Entries = "DebugMenu/Panel/Entries/";
		const string Modals = "MHNavManager/CanvasModal/";

		/// <summary>Opens the menu with a swipe, taps the entries (groups, then the action), goes back up and closes it.</summary>
		static void Run(string menu, params string[] entries)
		{
			Assert.True(Player.Scene.Swipe(menu, 100, 0));
			foreach (var entry in entries) Assert.True(Player.Scene.Tap(menu + "/Panel/Entries/" + entry), "no entry " + entry);
			for (int i = 1; i < entries.Length; i++) Assert.True(Player.Scene.Tap(menu + "/Panel/Back"));
			Assert.True(Player.Scene.Swipe(menu, 100, 0));
		}

		/// <summary>A swipe opens the menu, a group lists its tool's entries, a tap runs one.</summary>
		[Fact]
		public void ASwipeOpensTheMenuAndAnEntryRunsByTap()
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.Null(Player.Scene.Find("DebugMenu/Panel"));

			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Assert.True(Player.Scene.Tap(Entries + "UserManager"));
			Assert.NotNull(Player.Scene.Find(Entries + "Reset ai level (max)"));
			Assert.True(Player.Scene.Tap(Entries + "Set paying status dolphin"));

			Assert.Equal((int)DRADAFEN.PayingStatus.dolphin, (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyUserPayingStatus", -1));
			Assert.True(Player.Scene.Tap("DebugMenu/Panel/Back"));
			Assert.NotNull(Player.Scene.Find(Entries + "TWNCD"));
		}

		/// <summary>Tournament, after the practice game: TWNCD +1 gives a free-tournament token, which the balance on the
		/// after-practice modal counts up to.</summary>
		[Fact]
		public void TwncdPlusOneShowsATokenOnTheBalance()
		{
			Start("tournament");
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/CloseButton/Button"));
			Assert.True(Player.Scene.Tap("QuitButton"));
			Engine.Run(5f);
			string balance = Modals + "AfterPractice/modal_base(Clone)/Content/AfterPracticePrefab(Clone)/slot_balance/BalanceHolderPrefab/TournamentsNoCooldownBalance/Amount";
			Assert.Equal("0", Player.Scene.Find(balance).GetComponent<Text>().text);

			Run("DebugMenu", "TWNCD", "TWNCD +1");
			Engine.Run(2f);

			Assert.Equal("1", Player.Scene.Find(balance).GetComponent<Text>().text);
		}

		/// <summary>Quests/Print ALL Quests logs each quest the quest manager holds.</summary>
		[Fact]
		public void PrintAllQuestsLogsTheQuests()
		{
			Start("tournament");
			var logged = new List<string>();
			LogCallback log = (text, stack, type) => logged.Add(text);
			Application.logMessageReceived += log;
			Run("DebugMenu", "Quests", "Print ALL Quests");
			Application.logMessageReceived -= log;

			Assert.Contains(logged, l => l.StartsWith("Quest: [QuestModel: Title:Domination"));
		}

		/// <summary>Versus, in a round: "Top +200 score" puts the top player far ahead: its score bar fills to nine
		/// tenths of the board, the bottom one's stays at a tenth at most.</summary>
		[Fact]
		public void VersusTopPlus200MovesTheScoreBar()
		{
			Start("versus");
			string ribbon = Modals + "VersusStartRibbon/modal_base(Clone)/Content/VersusStartGameModal(Clone)/";
			Assert.True(Player.Scene.Tap("PlayButton"));
			Engine.Run(4f);
			Assert.True(Player.Scene.Tap(ribbon + "TopRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton"));
			Assert.True(Player.Scene.Tap(ribbon + "BottomRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton"));
			Engine.Run(3f);
			string boards = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameVersus(Clone)/";
			var top = (RectTransform)Player.Scene.Find(boards + "TopBoard/SolitaireBoardTop/ProgressBar/ScoreProgressBarTop/Fill").transform;
			var bottom = (RectTransform)Player.Scene.Find(boards + "BottomBoard/SolitaireBoardBottom/ProgressBar/ScoreProgressBarBottom/Fill").transform;
			Assert.InRange(top.anchorMax.x - top.anchorMin.x, 0f, 0.11f);

			Run("DebugConsoleVersus/DebugMenu(Clone)", "Top +200 score");
			Engine.Run(1f);

			Assert.Equal(0.9f, top.anchorMax.x - top.anchorMin.x, 3);
			Assert.InRange(bottom.anchorMax.x - bottom.anchorMin.x, 0f, 0.11f);
		}

		/// <summary>Single player, in a game: "Win game 4K" sends the 52 cards home, then the four kings and the results
		/// of a 4K win follow.</summary>
		[Fact]
		public void SinglePlayerWinGame4KEndsInTheFourKingsThenTheResults()
		{
			Start("singleplayer");

			Run("DebugMenu", "Win game 4K");
			for (int i = 0; i < 120 && Player.Scene.Find("4KingsAnimationModal(Clone)") == null; i++) Engine.Run(0.5f);

			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/FourKingsAnimation/modal_base(Clone)/Content/4KingsAnimationModal(Clone)"));
			for (int i = 0; i < 40 && Player.Scene.Find("GameResults(Clone)") == null; i++) Engine.Run(0.5f);
			Assert.Equal(Language.Get("GAME_END_4K_WIN"), Player.Scene.Find(Modals + "GameResults/modal_base(Clone)/Content/GameResults(Clone)/RibbonText").GetComponent<Text>().text);
		}

		/// <summary>The animation test scene deals the cards home and its menu button N plays animation N.</summary>
		[Fact]
		public void AMenuButtonPlaysItsFourKingsAnimation()
		{
			Player.Scene.Build("animationtest");
			Engine.Run(1f);
			var menu = Player.Scene.Find("animationtest/PlayMenu").transform;
			Assert.Equal("Arc", menu.GetChild(2).GetComponentInChildren<Text>().text);

			UnityEngine.EventSystems.Tap.Send(menu.GetChild(2).gameObject);
			Engine.Run(1f);

			Assert.NotNull(Player.Scene.Find("Arc(Clone)"));
			Assert.Equal(52, Player.Scene.Find("animationtest/AnimationLayer").GetComponentsInChildren<CardViewModel>().Length);
			Engine.Run(10f);
			Assert.Null(Player.Scene.Find("Arc(Clone)"));
			Assert.Equal(13, Player.Scene.Find("animationtest/SolitaireBoardUser/PlayerFoundationArea/Pile_club").GetComponentsInChildren<CardViewModel>().Length);
		}
	}
}
