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
	/// The ends of the tournament's rounds and tournaments (issue 11: JOBS.md C7, C8, C10, C12, C14, C15, C16, C17, E3, E4,
	/// F1, B6, G4, G8, H5, N2), reached from a fresh start as a player reaches them: the FTUE page, the practice game left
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

		/// <summary>Fresh start with these dev tools in the scene, as a dev places them, and the deal of this seed: the
		/// FTUE page, the practice game left, AfterPractice's Start; the first round is dealt and started.</summary>
		void StartTheFirstRound(params Type[] devTools)
		{
			Player.Scene.Build("tournament");
			UnityEngine.Random.InitState(11);
			foreach (var tool in devTools) new GameObject(tool.Name, tool);
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => roundsStarted++);
			Engine.Run(8f);
			Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next", 8f);
			Tap(Screens + "GameModal/modal_base(Clone)/CloseButton/Button", 0f);
			Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton", 5f);
			Tap(Modals + "AfterPractice/modal_base(Clone)/Content/AfterPracticePrefab(Clone)/Panel/StartButton", 0f);
			RunUntilTheNextRound();
		}

		/// <summary>The debug menu's Game entry, from its swipe to its close.</summary>
		static void DebugGame(string entry)
		{
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Tap("DebugMenu/Panel/Entries/Game", 0f);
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

		/// <summary>Cross-promo campaigns of these types on this placement, with their image, as a user places them.</summary>
		void PlaceCampaigns(string placement, params string[] types)
		{
			Directory.CreateDirectory(Path.Combine(dataDir, "server/cdn/banners"));
			Directory.CreateDirectory(Path.Combine(dataDir, "server/xpromo"));
			File.WriteAllText(Path.Combine(dataDir, "server/cdn/banners/towers.png"), "PNG");
			File.WriteAllText(Path.Combine(dataDir, "server/xpromo/CrossFetch"), "{\"banners\": [" + string.Join(", ", types.Select(type =>
				"{\"slug\": \"" + type + "\", \"type\": \"" + type + "\", \"chance\": 1, \"url\": \"https://example.com/towers\", \"placeholders\": [\"" + placement + "\"]," +
				" \"conditions\": {\"AND\": [{\"param\": \"is_jalbelio\", \"op\": \"=\", \"val\": \"1\"}]}," +
				" \"versions\": [{\"slug\": \"v1\", \"image\": {\"short\": \"banners/towers.png\", \"size\": {\"width\": 640, \"height\": 100}}, \"packages\": {}, \"zones\": []}]}")) + "]}");
		}

		/// <summary>C17, C10, C8: with AutoStopOpponent in the scene the opponent stops at the round's start and is stuck, so
		/// the round timer starts and counts down on the board; the player's draws send cards home by themselves (the auto
		/// end); when the timer runs out the round ends won, with the results.</summary>
		[Fact]
		public void WithTheOpponentStoppedTheRoundTimerRunsOutAndTheRoundIsWon()
		{
			StartTheFirstRound(typeof(AutoStopOpponent));
			RunUntilShown(Game + "/slot_end_game_timer/EndGameTimer/Time", 30f);
			Assert.Matches(@"^[0-3]:[0-5]\d$", Text(Game + "/slot_end_game_timer/EndGameTimer/Time"));

			DrawUntilStuck();
			Assert.NotEmpty(Player.Scene.Find(Game + "/slot_foundation_user").GetComponentsInChildren<CardViewModel>());
			Assert.True(Score("TextPlayerScore") > 0);
			Assert.Equal(0, Score("TextOpponentScore"));

			RunUntilShown(Results, 200f);
			Assert.NotNull(Player.Scene.Find(Results + "/Ribbon/Ribbon(Clone)/BackgroundGameResultWin"));
		}
	}
}
