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
	/// The ends of tower rounds, reached from the tower's start as a player reaches
	/// them: a round won by taps on the cards (the auto win sends the cards home once none is face down), the debug
	/// menu's "Show auto win", or given up through the new-game shop's Quit; then the screens that follow.
	/// </summary>
	public class TowerRoundEndTests : World
	{
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Bar = "MHNavManager/CanvasScreen/MenuBar/modal_base(Clone)/Content/MenuBar(Clone)";
		const string Shop = "MHNavManager/CanvasModal/NewGameShopModal/modal_base(Clone)/Content/NewGameShopModal(Clone)";
		const string Ldb = "MHNavManager/CanvasModal/TowerLeaderboard/modal_base(Clone)/Content/TowerLeaderboardModal(Clone)";
		const string Draw = "Deck/DeckContainer/Draw/Deck_Draw";
		const string Discard = "Deck/DeckContainer/Discard/Deck_Discard";
		const string Foundations = "Foundation/PlayerFoundation";

		void Start(int deal = -1, float seconds = 8f)
		{
			Player.Scene.Build("tower");
			// the debug menu's "Shuffle ID/Set forced shuffle ID" with a four kings deal
			if (deal > 0) EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, e => e.instance.forceShuffleId = deal);
			Engine.Run(seconds);
		}

		/// <summary>
		/// A missing pile gives no cards instead of null, so counts still work once the round has
		/// closed.
		/// </summary>
		static CardViewModel[] Cards(string path) { var pile = Player.Scene.Find(Game + "/" + path); return pile == null ? new CardViewModel[0] : pile.GetComponentsInChildren<CardViewModel>(); }

		/// <summary>
		/// Full path from the root, so a tap reaches that exact card.
		/// </summary>
		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		static string Text(string path) { return Player.Scene.Find(path).GetComponent<Text>().text; }

		static void Tap(string path, float wait = 1f)
		{
			Assert.True(Player.Scene.Tap(path), "no active " + path);
			Engine.Run(wait);
		}

		/// <summary>A plain player's round: the discard's top, then each tableau pile's last card and the first face-up card
		/// over its face-down ones, until one goes home or turns a card; else a draw. The auto win takes over once no card is
		/// face down: this waits for its last card home, or for the round's end.</summary>
		static void PlayTheRound()
		{
			var round = Player.Scene.Find(Game);
			// A card home is worth 100 and a turned card 1, so either raises this. At most 21
			// cards start face down (0 + 1 + … + 6), so a card home always outweighs turned cards.
			// For example, 3 home with 10 face down gives 290.
			int Progress() { return 100 * Cards(Foundations).Length - Cards("Tableau").Count(c => c.GetCard().IsFaceDown()); }
			// At most 60 passes without progress. Unity's == null is true once the round object is
			// destroyed.
			for (int idle = 0; idle < 60 && round != null && Cards("Tableau").Any(c => c.GetCard().IsFaceDown()); idle++)
			{
				int before = Progress();
				var piles = Player.Scene.Find(Game + "/Tableau/GameboardPiles").GetComponentsInChildren<CardPileViewModel>().Select(p => p.GetComponentsInChildren<CardViewModel>());
				// The first face-up card is taken only when the pile's bottom card is face down;
				// otherwise it is null and filtered out.
				var ends = piles.Where(p => p.Length > 0).SelectMany(p => new[] { p.Last(), p.FirstOrDefault(c => c.GetCard().IsFaceUp() && p[0].GetCard().IsFaceDown()) });
				// Listed before any tap, because taps move cards between piles.
				foreach (var card in Cards(Discard).Reverse().Take(1).Concat(ends.Where(c => c != null).Distinct()).ToList())
				{
					Tap(PathOf(card.transform), 0.3f);
					// -1 becomes 0 after the loop's increment and skips the draw below.
					if (round == null || Progress() > before) { idle = -1; break; }
				}
				var draw = Cards(Draw);
				// With no card left in the draw pile, the pile itself is tapped.
				if (idle >= 0) Tap(draw.Length > 0 ? PathOf(draw.Last().transform) : Game + "/" + Draw, 0.3f);
			}
			// Up to 400 frames for the auto win to bring all 52 cards home.
			for (int frame = 0; frame < 400 && round != null && Cards(Foundations).Length < 52; frame++) Engine.Step();
		}

		static void GiveUp()
		{
			Tap("NewGameButton");
			Tap(Shop + "/QuitButton");
		}

		static void DebugAutoWin()
		{
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Tap("DebugMenu/Panel/Entries/Show auto win", 0f);
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Engine.Run(25f);
		}

		/// <summary>The server's state file as a user places it: today's tower board (or yesterday's, ended) with these points.</summary>
		void PlaceTowerBoard(bool ended, params int[] rivalAndPlayerPoints)
		{
			// Version is the day's count since 1970-01-01 UTC, and EndsAt is the next midnight.
			// Day 19000 ends at the start of day 19001.
			var day = DateTime.UtcNow.Date.AddDays(ended ? -1 : 0);
			// Points pair with ids by position: the first is the rival, the second the player.
			// Passing one value leaves the player off the board.
			string[] ids = { "rival", "1" }; // the player is its CIL id
			var joined = Enumerable.Range(0, rivalAndPlayerPoints.Length);
			Directory.CreateDirectory(dataDir);
			File.WriteAllText(Path.Combine(dataDir, "server-state.json"), "{\"Boards\": {\"solitaire/tower_daily\": {\"Daily\": true, \"Version\": " +
				(int)(day - new DateTime(1970, 1, 1)).TotalDays + ", \"EndsAt\": \"" + day.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"," +
				" \"Points\": {" + string.Join(", ", joined.Select(i => "\"" + ids[i] + "\": " + rivalAndPlayerPoints[i])) + "}," +
				" \"Joined\": {" + string.Join(", ", joined.Select(i => "\"" + ids[i] + "\": " + i)) + "}}}," +
				" \"LeaderboardUsers\": {\"solitaire/rival\": {\"Name\": \"Rival\"}}, \"CilDocuments\": [], \"QuestProgress\": {}}");
		}

		/// <summary>A round given up through the new-game shop's Quit ends the tower: the day's leaderboard, then a new
		/// round on a new deal.</summary>
		[Fact]
		public void GivingUpEndsTheRoundWithTheLeaderboardThenDealsANewRound()
		{
			Start();
			string firstDeal = string.Join(",", Cards("Tableau").Select(c => c.name));

			GiveUp();
			Engine.Run(2f);
			Assert.Null(Player.Scene.Find(Game));
			Assert.Equal("ANONYMOUS_PLAYER_NAME", Text(Ldb + "/Ranks/Ranks/ElementsTopFour/Row0/Name"));

			Engine.Run(8f);
			Assert.Null(Player.Scene.Find(Ldb));
			// A fresh deal: 28 cards on the tableau.
			Assert.Equal(28, Cards("Tableau").Length);
			Assert.NotEqual(firstDeal, string.Join(",", Cards("Tableau").Select(c => c.name)));
			Assert.True(Player.Scene.Find(Bar + "/NewGameButton").GetComponent<Button>().IsInteractable());
		}

		/// <summary>A round won by taps with a better score than the day's leader: the leaderboard modal with the
		/// player on it, then the next floor's round keeps the score.</summary>
		[Fact]
		public void ARoundWonByTapsWithABetterScoreShowsTheLeaderboard()
		{
			// Only the rival is on the board, with 300.
			PlaceTowerBoard(false, 300);
			Start(991126);

			PlayTheRound();

			Engine.Run(3f);
			var names = Player.Scene.Find(Ldb).GetComponentsInChildren<Text>().Where(t => t.name == "Name").Select(t => t.text);
			Assert.Equal(new[] { "ANONYMOUS_PLAYER_NAME", "Rival" }, names.OrderBy(n => n));
			Engine.Run(8f);
			Assert.Equal(28, Cards("Tableau").Length);
			// 52 cards home at 10 each.
			Assert.Equal("520", Text(Bar + "/ScoreArea/ScoreTextContainer/Score"));
		}

		/// <summary>Tower: after a won round the next round opens with the rate-us modal.</summary>
		[Fact]
		public void AWonRoundOpensRateUsAtTheNextRound()
		{
			Start();
			Assert.Null(Player.Scene.Find("RateUs(Clone)"));

			DebugAutoWin();

			Assert.Equal("Do you like Solitaire?", Text("MHNavManager/CanvasPopup/RateUs/modal_base(Clone)/Content/RateUs(Clone)/Panel/do_you_like_text"));
			Assert.NotNull(Player.Scene.Find(Game + "/" + Draw));
		}

		/// <summary>From the third floor each card home scores twice the base; the menu bar shows x2.</summary>
		[Fact]
		public void FromTheThirdFloorTheMultiplierIsTwo()
		{
			Start();
			string multiplier = Bar + "/MultiplierArea/MultiplierContainer/Multiplier";
			DebugAutoWin();
			// The rate-us modal from the first win is closed before the next round.
			Tap("MHNavManager/CanvasPopup/RateUs/modal_base(Clone)/Content/RateUs(Clone)/Panel/no_button");
			Assert.Equal("x1", Text(multiplier));

			DebugAutoWin();
			Assert.Equal("x2", Text(multiplier));
			// The second round still scored at x1: 520 + 520.
			Assert.Equal("1040", Text(Bar + "/ScoreArea/ScoreTextContainer/Score"));

			DebugAutoWin();
			// The third round at x2: 1040 + 52 × 20.
			Assert.Equal("2080", Text(Bar + "/ScoreArea/ScoreTextContainer/Score"));
		}

		/// <summary>Each won round takes the elevator a floor up; past the third floor the bottom background piece is
		/// built again as the next floors above.</summary>
		[Fact]
		public void PastTheThirdFloorTheNextFloorsAreBuilt()
		{
			Start();
			string background = "MHNavManager/CanvasScreen/TowerModal/modal_base(Clone)/Content/TowerModal(Clone)/Background/";
			Assert.NotNull(Player.Scene.Find(background + "Bottom/BackPiece_1-3_/Ground"));
			Assert.NotNull(Player.Scene.Find(background + "Top/BackPiece_4-6_/Sky1"));

			DebugAutoWin();
			Tap("MHNavManager/CanvasPopup/RateUs/modal_base(Clone)/Content/RateUs(Clone)/Panel/no_button");
			DebugAutoWin();
			DebugAutoWin();

			Assert.NotNull(Player.Scene.Find(background + "Bottom/BackPiece_7-9_/Sky2"));
			Assert.NotNull(Player.Scene.Find(background + "Top/BackPiece_4-6_"));
		}

		/// <summary>The day ended with the player second: the round's start shows the last result and pays its Magic.</summary>
		[Fact]
		public void TheLastDaysResultToastPaysItsMagic()
		{
			// The rival's 1000 puts the player's 100 at rank 2; the rewards list's second entry,
			// 3, is paid.
			PlaceTowerBoard(true, 1000, 100);
			Place("leaderboard-rewards.json", "{\"tower_daily\": [5, 3, 1]}");
			// Four seconds keeps the toast on screen.
			Start(seconds: 4f); // the round has started; the toast stays 4 s

			Assert.Equal("Last result: 100 points, rank 2, 3 Magic", Text(Game + "/LastResultArea/LastResult/Text"));
			// The balance after the 3 Magic is paid.
			Assert.Equal("8", Text(Bar + "/MagicArea/MagicButton/ButtonUseMagicGame/Quantity"));
		}

		/// <summary>Tower: a campaign for the in-game banner fills the tower round's banner slot.</summary>
		[Fact]
		public void ACampaignFileFillsTheTowerRoundsBanner()
		{
			PlaceCampaigns("MOBILE_BANNER_IN_GAME_ROUND_SP", "MOBILE_BANNER");
			Start();

			Assert.NotNull(Player.Scene.Find(Game + "/BannerArea/GameBanner/BannerSlot/XPromoBannerBackground"));
		}

		/// <summary>Tower: AdMob and FAN interstitials after the round have no ad to show: no interstitial, the next
		/// round opens.</summary>
		[Fact]
		public void AdMobAndFanInterstitialsShowNothingAndTheNextRoundOpens()
		{
			PlaceCampaigns("MOBILE_INTERSTITIAL_AFTER_ROUND", "MOBILE_ADMOB_INTERSTITIAL", "MOBILE_FAN_INTERSTITIAL");
			Start();

			GiveUp();
			Engine.Run(10f);

			Assert.Null(Player.Scene.Find("XPromoInterstitialPrefab(Clone)"));
			Assert.Equal(28, Cards("Tableau").Length);
		}
	}
}
