/*
 * Single player board tests drive the game through scene taps and timed engine runs, then read the
 * board back from the CardViewModel components under the game modal. Each test calls Start first,
 * which builds the scene and has the shuffle manager use a fixed deal before its startup run. The
 * helpers turn components into scene paths, tap them and wait, treating the last card child of a
 * pile as its top card. DrawAnAce and the won-game loop build on TapDraw, which also handles an
 * empty Draw pile.
 */
using System.Collections.Generic;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The board jobs of the single player game screen, played as the player plays them: taps on the cards, the Draw pile,
	/// the hint bulb and the menu bar. The deal is fixed through the shuffle manager's debug setting (forceShuffleId).
	/// </summary>
	public class SinglePlayerJobsTests : World
	{
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Bar = "MHNavManager/CanvasModal/slot_menu_bar/MenuBar(Clone)";
		const string Draw = "Deck/DeckContainer/Draw/Deck_Draw";
		const string Discard = "Deck/DeckContainer/Discard/Deck_Discard";
		const string Foundations = "Foundation/PlayerFoundation";
		const int Deal = 991126; // a four kings deal

		void Start()
		{
			Player.Scene.Build("singleplayer");
			// The listener is registered before the engine runs, so the shuffle manager requested
			// during the 6 s startup gets the fixed deal id.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, e => e.instance.forceShuffleId = Deal);
			Engine.Run(6f);
		}

		static CardViewModel[] Cards(string path) { return Player.Scene.Find(Game + "/" + path).GetComponentsInChildren<CardViewModel>(); }

		/// <summary>
		/// Recurses up to the root and joins the names, giving the full path form that
		/// Player.Scene.Tap takes.
		/// </summary>
		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>
		/// The default 0.6 s wait lets a card's move finish before the next read.
		/// </summary>
		static void Tap(Component card, float wait = 0.6f)
		{
			Assert.True(Player.Scene.Tap(PathOf(card.transform)));
			Engine.Run(wait);
		}

		static void TapDraw()
		{
			var draw = Cards(Draw);
			// With cards left, the top card is tapped. With an empty pile, the pile itself is
			// tapped, which the reset test relies on.
			if (draw.Length > 0) Tap(draw.Last());
			else { Assert.True(Player.Scene.Tap(Game + "/" + Draw)); Engine.Run(0.6f); }
		}

		static string Score() { return Player.Scene.Find(Bar + "/ScoreArea/ScoreTextContainer/Score").GetComponent<Text>().text; }

		/// <summary>Draws until an Ace tops the Discard pile.</summary>
		static CardViewModel DrawAnAce()
		{
			// 24 is this deal's Draw pile size, as the new-game test counts. Running through it
			// without an Ace fails the test instead of looping on.
			for (int i = 0; i < 24; i++)
			{
				TapDraw();
				var top = Cards(Discard).Last();
				if (top.GetCard().Value == CardValue.ACE) return top;
			}
			throw new Xunit.Sdk.XunitException("no Ace in the Draw pile");
		}

		[Fact]
		public void TappingAnAceSendsItUnderItsSuitPile()
		{
			Start();
			var ace = DrawAnAce();

			Tap(ace, 1f);

			// The suit name is lowercased for the pile's name, e.g. a suit named SPADES gives
			// Pile_spades.
			var pile = Foundations + "/Pile_" + ace.GetCard().Suit.ToString().ToLower() + "/Foundation";
			Assert.Equal(new[] { ace }, Cards(pile));
			Assert.DoesNotContain(ace, Cards(Discard));
		}

		[Fact]
		public void DrawingTheWholePileFillsTheDiscardAndTappingTheEmptyDrawResetsIt()
		{
			Start();
			// Reversed because the last child is the top, so the list follows the order the cards
			// come off.
			var order = Cards(Draw).Reverse().Select(c => c.GetCard()).ToList();

			for (int i = 0; i < 24; i++) TapDraw();

			Assert.Empty(Cards(Draw));
			// Each drawn card lands on top of the Discard, so the first card drawn sits first,
			// which matches the reversed Draw order.
			Assert.Equal(order, Cards(Discard).Select(c => c.GetCard()));
			Assert.All(Cards(Discard), c => Assert.True(c.GetCard().IsFaceUp()));

			TapDraw();

			Assert.Empty(Cards(Discard));
			Assert.Equal(order, Cards(Draw).Reverse().Select(c => c.GetCard()));
		}

		[Fact]
		public void UndoBringsTheCardSentHomeBackAndTakesItsPointsAway()
		{
			Start();
			var ace = DrawAnAce();
			Tap(ace, 1f);
			// One Ace sent home scores 10, and the undo must bring the score back to 0.
			Assert.Equal("10", Score());

			Assert.True(Player.Scene.Tap(Bar + "/UndoArea/UndoButton"));
			Engine.Run(1f);

			Assert.Same(ace, Cards(Discard).Last());
			Assert.Empty(Player.Scene.Find(Game + "/" + Foundations).GetComponentsInChildren<CardViewModel>());
			Assert.Equal("0", Score());
		}

		[Fact]
		public void TheHintBulbLightsACardThatCanMoveAndShowsItsWay()
		{
			Start();
			Assert.DoesNotContain(Player.Scene.Find(Game + "/Tableau").GetComponentsInChildren<Transform>(), t => t.name == "Highlight");

			Assert.True(Player.Scene.Tap(Game + "/HintArea/ButtonHint"));
			Engine.Run(1.2f); // the card shakes, then a copy of it flies towards where it can go

			var lit = Player.Scene.Find(Game).GetComponentsInChildren<CardViewModel>().Where(c => c.transform.Find("Highlight").gameObject.activeSelf).ToList();
			Assert.Single(lit);
			var ghost = Player.Scene.Find(Game + "/MovingLayer").GetComponentsInChildren<CardViewModel>().Single();
			Assert.Equal((lit[0].GetCard().Suit, lit[0].GetCard().Value), (ghost.GetCard().Suit, ghost.GetCard().Value));
		}

		/// <summary>With a card that can move, the automatic hint waits the available-moves time, not the no-moves time.</summary>
		[Fact]
		public void TheAutomaticHintWaitsTheAvailableMovesTimeWhenACardCanMove()
		{
			Start();
			var autoHint = Player.Scene.Find(Game + "/HintArea/ButtonHint").GetComponent<AutoHint>();
			// With no available-moves delay and a 1000 s no-moves delay, a highlight within 2.2 s
			// can only come from the available-moves timer.
			autoHint.availableMovesFirstTime = 0;
			autoHint.noMovesFirstTime = 1000;
			Engine.Run(2.2f);

			Assert.Single(Player.Scene.Find(Game).GetComponentsInChildren<CardViewModel>(), c => c.transform.Find("Highlight").gameObject.activeSelf);
		}

		[Fact]
		public void NewGameFromTheMenuBarGivesUpTheGameAndDealsAgain()
		{
			Start();
			TapDraw();
			var firstBoard = Player.Scene.Find(Game + "/SolitaireBoardUser");

			Assert.True(Player.Scene.Tap(Bar + "/NewGameMenuButton"));
			Assert.True(Player.Scene.Tap(Bar + "/ContextMenu/NewGameArea/NewGameButton"));
			Engine.Run(6f);

			// Unity's overloaded == reports a destroyed object as null, which Assert.Null would
			// not see.
			Assert.True(firstBoard == null);
			Assert.NotNull(Player.Scene.Find(Game + "/SolitaireBoardUser"));
			Assert.Equal(24, Cards(Draw).Length);
			Assert.Empty(Cards(Discard));
			// Two are counted: the game given up and the new deal.
			Assert.Equal(2, (int)MHPlayerPrefs.GetPref(PrefType.INT, MHSessionID.Get() + "_tournamentsPlayed", 0));
			Assert.True(Player.Scene.Find(Bar + "/NewGameMenuButton").GetComponent<Button>().IsInteractable());
		}

		[Fact]
		public void AWonGameSavesTheWinTheBestScoreAndTheBestTime()
		{
			Start();
			// a plain player: discard top, then the face-up tableau cards, until one goes home or turns a card; else draw
			int Progress() { return 100 * Cards(Foundations).Length - Cards("Tableau").Count(c => c.GetCard().IsFaceDown()); }
			for (int idle = 0; idle < 60 && Cards(Foundations).Length < 52; idle++)
			{
				int before = Progress();
				var candidates = Cards(Discard).Reverse().Take(1).Concat(Cards("Tableau").Where(c => c.GetCard().IsFaceUp())).ToList();
				foreach (var card in candidates)
				{
					Tap(card);
					// Setting idle to -1 lets the loop's increment bring it to 0. Sixty passes in
					// a row without progress end the loop.
					if (Progress() > before) { idle = -1; break; }
				}
				if (idle >= 0) TapDraw();
			}
			Assert.Equal(52, Cards(Foundations).Length);
			Engine.Run(3f);

			string session = MHSessionID.Get();
			Assert.Equal(1, (int)MHPlayerPrefs.GetPref(PrefType.INT, session + "_tournamentWins", 0));
			// 520 is 52 cards at the 10 points one Ace scored.
			Assert.True((int)MHPlayerPrefs.GetPref(PrefType.INT, session + "_ppKeyBestScore", 0) >= 520);
			Assert.InRange((int)MHPlayerPrefs.GetPref(PrefType.INT, session + "_ppKeyBestTime", 0), 1, 100000);
		}
	}
}
