/*
 * Checks the Klondike rules by building boards directly, the way the game controllers join the
 * classes. Each board is dealt by DeckDealer from a shuffle id. FindShuffle scans ids for a deal
 * with the layout a case needs. Moves go out on the board's own bus and the engine runs so
 * animated moves and end-game timers can finish. The constructor answers every module-manager
 * request with two default modules, and the score, end-game, undo and hint managers are attached
 * to the players and bus per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlraVex;
using HintPowerUp;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.SinglePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Player = AlraVex.Player;

	/// <summary>
	/// The Klondike rules the game's jobs rest on, through the classes as the game controllers join them: a board model
	/// dealt by DeckDealer from a shuffle id, moves sent on the board bus as the pile controller sends a player's move,
	/// the score managers, the end game managers, undo and hints listening on the same bus.
	/// </summary>
	public class GameplayRulesTests : World
	{
		/// <summary>The modules the build offers, at their default values (the game reads them through GetMHModule).</summary>
		class BuildModules : IMHModuleManager
		{
			readonly List<MHModule> modules;
			public BuildModules(params MHModule[] modules) { this.modules = modules.ToList(); }
			/// <summary>
			/// Returns the first module of the asked type, or null when none was given.
			/// </summary>
			public T GetModuleFromBuild<T>() where T : MHModule { return modules.OfType<T>().FirstOrDefault(); }
		}

		public GameplayRulesTests()
		{
			var modules = new BuildModules(ScriptableObject.CreateInstance<AutoOpponentMHModule>(),
				ScriptableObject.CreateInstance<SingleScoreMHModule>());
			// Answers each GetModuleManager request by setting the manager on the event itself.
			EventBus.Instance.AddListener<MHModuleChannel.GetModuleManager>(this, e => e.ModuleManager = modules);
		}

		#region Set up as the game controllers do
		static Player NewPlayer(bool local)
		{
			// A non-local player is marked as using the opponent board.
			var player = new Player(local ? "me" : "them") { isLocalPlayer = local, isUsingOpponentBoard = !local };
			player.Init();
			return player;
		}

		/// <summary>Game.InitSolitaireBoard, then the board view-model's StartDeal.</summary>
		static SolitaireBoardModel Deal(Player player, int shuffleId, ICardRules rules = null)
		{
			var board = new SolitaireBoardModel(shuffleId, player, null, rules, 8);
			// A null player is allowed: the board gets no animations and no gameData link.
			board.moveWithAnimations = player != null && player.isLocalPlayer;
			if (player != null) {
				player.gameData.board = board;
			}
			board.dealer = new DeckDealer();
			board.StartDeal();
			return board;
		}

		/// <summary>The first shuffle id whose deal has what the test needs.</summary>
		static int FindShuffle(Func<SolitaireBoardModel, bool> wanted)
		{
			// Checks ids 1 to 19999 in order and stops each scanned board before trying the next.
			// It throws if no deal matches.
			for (int id = 1; id < 20000; id++) {
				var board = Deal(null, id);
				bool found = wanted(board);
				board.AtStopGame(new GameChannel.StopGame());
				if (found) {
					return id;
				}
			}
			throw new InvalidOperationException("no such deal");
		}

		/// <summary>A player's move as the pile controller sends it when moves are animated; true when the board made it.</summary>
		static bool Move(SolitaireBoardModel board, Card card, CardPileModel from, CardPileModel to)
		{
			bool? done = null;
			// done stays null until the board's callback runs. One second of engine time lets the
			// animated move finish, and the NotNull check makes sure it answered.
			board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(card, from, to, BoardChannel.MoveCardSource.PLAYER_INPUT, ok => done = ok));
			Engine.Run(1f);
			Assert.NotNull(done);
			return done.Value;
		}

		static Card Top(SolitaireBoardModel board, int pile) { return board.pilesTableau[pile].GetLastCard(); }

		/// <summary>The tableau rule, stated independently: one lower, the other colour.</summary>
		static bool GoesOn(Card card, Card onto)
		{
			// For example, a black 6 goes on a red 7. A red 6 on a red 7 does not, and neither
			// does a black 5 on a red 7.
			return card.IsColorRed() != onto.IsColorRed() && (int)card.Value == (int)onto.Value - 1;
		}

		static string Show(CardPileModel pile) { return string.Join(" ", pile.cards.Select(c => c.ToString())); }

		static string ShowBoard(SolitaireBoardModel board)
		{
			// Snapshot of every pile in a fixed order: seven tableau piles, draw, discard, then
			// the foundations. Equal strings mean equal boards.
			return string.Join(" | ", board.pilesTableau.Concat(new CardPileModel[] { board.pileDraw, board.pileDiscard })
				.Concat(board.pileFoundations.Values).Select(Show));
		}

		/// <summary>
		/// All 42 ordered pairs of different tableau piles.
		/// </summary>
		static IEnumerable<(int from, int to)> Pairs()
		{
			for (int i = 0; i < 7; i++)
				for (int j = 0; j < 7; j++)
					if (i != j) yield return (i, j);
		}

		static bool AnyCardMove(SolitaireBoardModel b)
		{
			// Looks only at tableau tops: an Ace that could go home, or a top that fits another
			// top. The draw pile is ignored.
			return Enumerable.Range(0, 7).Any(i => Top(b, i).Value == CardValue.ACE) || Pairs().Any(p => GoesOn(Top(b, p.from), Top(b, p.to)));
		}

		IEndGameResult WaitForTheResult(float seconds)
		{
			IEndGameResult result = null;
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, e => result = e.gameResult);
			Engine.Run(seconds);
			// The listener is removed after each wait, so a later wait does not also collect into
			// this call's local.
			EventBus.Instance.RemoveAllListeners<GameChannel.TheGameHasFinished>(this);
			Assert.NotNull(result);
			return result;
		}
		#endregion

		/// <summary>A shuffle id always deals the same board, another id another.</summary>
		[Fact]
		public void AShuffleIdAlwaysDealsTheSameBoardAndAnotherIdAnother()
		{
			AddAnimationManager();
			// Dealing 7 twice gives the same layout, and 8 gives another.
			string deal = ShowBoard(Deal(NewPlayer(true), 7));

			Assert.Equal(deal, ShowBoard(Deal(NewPlayer(true), 7)));
			Assert.NotEqual(deal, ShowBoard(Deal(NewPlayer(true), 8)));
		}

		[Fact]
		public void TheBoardMakesOnlyTheMovesKlondikeAllowsOnTheTableau()
		{
			AddAnimationManager();
			// A deal with a legal move off a face-down card, a same colour one lower, and an other colour more than one lower
			Func<SolitaireBoardModel, (int from, int to), bool> sameColourOneLower = (b, p) =>
				Top(b, p.from).IsColorRed() == Top(b, p.to).IsColorRed() && (int)Top(b, p.from).Value == (int)Top(b, p.to).Value - 1;
			Func<SolitaireBoardModel, (int from, int to), bool> otherColourNotOneLower = (b, p) =>
				Top(b, p.from).IsColorRed() != Top(b, p.to).IsColorRed() && (int)Top(b, p.from).Value < (int)Top(b, p.to).Value - 1;
			// from > 0 keeps the legal move off pile 0, which holds a single card in a Klondike
			// deal. That leaves a face-down card underneath to check after the move.
			int id = FindShuffle(b => Pairs().Any(p => p.from > 0 && GoesOn(Top(b, p.from), Top(b, p.to)))
				&& Pairs().Any(p => sameColourOneLower(b, p)) && Pairs().Any(p => otherColourNotOneLower(b, p)));
			var board = Deal(NewPlayer(true), id);
			var legal = Pairs().First(p => p.from > 0 && GoesOn(Top(board, p.from), Top(board, p.to)));
			var before = ShowBoard(board);

			foreach (var bad in new[] { Pairs().First(p => sameColourOneLower(board, p)), Pairs().First(p => otherColourNotOneLower(board, p)) }) {
				Assert.False(Move(board, Top(board, bad.from), board.pilesTableau[bad.from], board.pilesTableau[bad.to]));
			}
			// Both refused moves leave the whole board as it was.
			Assert.Equal(before, ShowBoard(board));

			var card = Top(board, legal.from);
			var under = board.pilesTableau[legal.from].cards[board.pilesTableau[legal.from].cards.Count - 2];
			var onto = Top(board, legal.to);
			Assert.True(Move(board, card, board.pilesTableau[legal.from], board.pilesTableau[legal.to]));
			// The last two cards of the target pile are the old top, then the moved card.
			Assert.Equal(new[] { onto, card }, board.pilesTableau[legal.to].cards.Skip(board.pilesTableau[legal.to].cards.Count - 2));
			Assert.Same(under, Top(board, legal.from));
			// The uncovered card is turned face up and can be played.
			Assert.True(under.IsFaceUp() && under.IsInteractable);
			Assert.Same(board.pilesTableau[legal.to], board.GetPileForCard(card));
		}

		[Fact]
		public void FoundationsGoBySuitFromTheAceUpAndOnlyAKingFillsAnEmptyPile()
		{
			AddAnimationManager();
			// Pile 1 holds an Ace alone; its Two, a higher card of its suit and a King are on top of other piles
			int id = FindShuffle(b => Top(b, 0).Value == CardValue.ACE
				&& Enumerable.Range(1, 6).Any(i => Top(b, i).Suit == Top(b, 0).Suit && Top(b, i).Value == CardValue.TWO)
				&& Enumerable.Range(1, 6).Any(i => Top(b, i).Suit == Top(b, 0).Suit && Top(b, i).Value > CardValue.TWO && Top(b, i).Value < CardValue.KING)
				&& Enumerable.Range(1, 6).Any(i => Top(b, i).Value == CardValue.KING));
			var board = Deal(NewPlayer(true), id);
			var ace = Top(board, 0);
			int twoPile = Enumerable.Range(1, 6).First(i => Top(board, i).Suit == ace.Suit && Top(board, i).Value == CardValue.TWO);
			int higherPile = Enumerable.Range(1, 6).First(i => Top(board, i).Suit == ace.Suit && Top(board, i).Value > CardValue.TWO && Top(board, i).Value < CardValue.KING);
			int kingPile = Enumerable.Range(1, 6).First(i => Top(board, i).Value == CardValue.KING);
			var home = board.pileFoundations[ace.Suit];
			var otherHome = board.pileFoundations.Values.First(f => f != home);

			// A Two before its Ace is refused.
			Assert.False(Move(board, Top(board, twoPile), board.pilesTableau[twoPile], home));
			// An Ace is refused on another suit's foundation.
			Assert.False(Move(board, ace, board.pilesTableau[0], otherHome));
			Assert.True(Move(board, ace, board.pilesTableau[0], home));
			// After the Ace, only the Two is accepted; a higher card of the suit is refused.
			Assert.False(Move(board, Top(board, higherPile), board.pilesTableau[higherPile], home));
			Assert.True(Move(board, Top(board, twoPile), board.pilesTableau[twoPile], home));
			Assert.Equal(new[] { CardValue.ACE, CardValue.TWO }, home.cards.Select(c => c.Value));
			Assert.Empty(otherHome.cards);

			int otherPile = Enumerable.Range(1, 6).First(i => Top(board, i).Value != CardValue.KING);
			// Pile 0 is empty once its lone Ace has gone home. A non-King is refused there and the
			// pile stays empty.
			Assert.False(Move(board, Top(board, otherPile), board.pilesTableau[otherPile], board.pilesTableau[0]));
			Assert.Empty(board.pilesTableau[0].cards);
			var king = Top(board, kingPile);
			Assert.True(Move(board, king, board.pilesTableau[kingPile], board.pilesTableau[0]));
			Assert.Equal(new[] { king }, board.pilesTableau[0].cards);
		}

		[Fact]
		public void TournamentScoreIsAPointPerCardHomeAPointForFirstAndFiftyForFourKingsWhichWinsTheRound()
		{
			AddAnimationManager();
			// Both players get the same deal, with an Ace alone on pile 0.
			int id = FindShuffle(b => Top(b, 0).Value == CardValue.ACE);
			var user = NewPlayer(true);
			var opponent = NewPlayer(false);
			var players = new List<Player> { user, opponent };
			Deal(user, id);
			Deal(opponent, id);
			var endManager = new EndGameManager(players);
			var bonusManager = new BonusManager();
			bonusManager.Init(players);
			foreach (var p in players) {
				p.managers.scoreManager = new PlayerScore(p, bonusManager);
			}
			var updates = new List<(int oldScore, int score, bool bonus)>();
			// Records only the user's score updates, on the user's board bus.
			user.gameData.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, e => updates.Add((e.oldScore, e.score, e.isBonus)));

			var userAce = Top(user.gameData.board, 0);
			Assert.True(Move(user.gameData.board, userAce, user.gameData.board.pilesTableau[0], user.gameData.board.pileFoundations[userAce.Suit]));
			var oppAce = Top(opponent.gameData.board, 0);
			// The opponent's move is the plain, non-animated move from CONTROLLER, so the user's
			// card arrives home first.
			opponent.gameData.board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(oppAce, opponent.gameData.board.pilesTableau[0],
				opponent.gameData.board.pileFoundations[oppAce.Suit], BoardChannel.MoveCardSource.CONTROLLER));
			Assert.Equal(2, user.gameData.GetPlayerScore());
			Assert.Equal(1, opponent.gameData.GetPlayerScore());
			// One update from 0 to 2 without the bonus flag: a point for the card plus a point for
			// sending it first. The opponent, second, gets only 1.
			Assert.Equal(new[] { (0, 2, false) }, updates);

			user.gameData.board.FillFoundations();
			var result = WaitForTheResult(45f);

			Assert.Equal(52, user.gameData.CardsSent);
			// 52 cards home, 52 of them first, plus 50 for the four kings: 154.
			Assert.Equal(52 + 52 + 50, user.gameData.GetPlayerScore());
			Assert.Equal((52 + 52, 52 + 52 + 50, true), updates.Last());
			// The four-kings bonus arrives once, as the last update.
			Assert.Equal(1, updates.Count(u => u.bonus));
			Assert.Equal(1, opponent.gameData.GetPlayerScore());
			Assert.Equal(ResultType.Won4K, result.GetResult());
			Assert.True(result.IsAnyWin());
			Assert.Equal(154, result.GetLocalUserScore());
			Assert.Equal(52, result.GetLocalUserCardsSentFirst());
		}

		[Fact]
		public void TheRoundEndsWonLostDrawnOrForfeitedByTheScoresWhenPlayersAreStuck()
		{
			// Deals both players shuffle 3, sets their scores, lets end finish the round, then
			// waits two seconds for the result.
			IEndGameResult Round(int userScore, int oppScore, Action<Player, Player, EndGameManager> end)
			{
				var user = NewPlayer(true);
				var opponent = NewPlayer(false);
				Deal(user, 3);
				Deal(opponent, 3);
				var manager = new EndGameManager(new List<Player> { user, opponent });
				user.gameData.SetPlayerScore(userScore);
				opponent.gameData.SetPlayerScore(oppScore);
				end(user, opponent, manager);
				return WaitForTheResult(2f);
			}

			// The user being stuck while behind is enough to lose; the opponent need not be stuck.
			var behindAndStuck = Round(10, 20, (u, o, m) => u.gameData.SetStuck(true));
			Assert.Equal(ResultType.Lost, behindAndStuck.GetResult());
			Assert.True(behindAndStuck.IsAnyLose());

			var bothStuckAhead = Round(30, 20, (u, o, m) => { u.gameData.SetStuck(true); o.gameData.SetStuck(true); });
			Assert.Equal(ResultType.Won, bothStuckAhead.GetResult());
			Assert.True(bothStuckAhead.IsAnyWin());

			var bothStuckEven = Round(20, 20, (u, o, m) => { o.gameData.SetStuck(true); u.gameData.SetStuck(true); });
			Assert.Equal(ResultType.Draw, bothStuckEven.GetResult());
			Assert.False(bothStuckEven.IsAnyWin() || bothStuckEven.IsAnyLose());

			var opponentAllHome = Round(40, 154, (u, o, m) => {
				o.gameData.CardsSent = 52;
				o.gameData.board.endGameManagerBus.Publish(new BoardChannel.UserFinishedGame(o, true, false));
			});
			Assert.Equal(ResultType.Lost4K, opponentAllHome.GetResult());
			Assert.True(opponentAllHome.IsAnyLose());

			// A forfeit is a loss even when the user is ahead.
			var forfeitAhead = Round(30, 0, (u, o, m) => m.UserForfeit());
			Assert.Equal(ResultType.Forfeit, forfeitAhead.GetResult());
			Assert.True(forfeitAhead.IsAnyLose() && !forfeitAhead.IsAnyWin());
		}

		[Fact]
		public void SinglePlayerScoresTenACardAndAddsTheBonusesWhenAllCardsAreHome()
		{
			AddAnimationManager();
			// The Ace sits on piles 1 to 6, so moving it uncovers a card.
			int id = FindShuffle(b => Enumerable.Range(1, 6).Any(i => Top(b, i).Value == CardValue.ACE));
			var user = NewPlayer(true);
			var board = Deal(user, id, new CardRulesKlondike(true));
			user.gameData.boardTimer = new BoardTimer(board.myBus, -1, 2);
			var score = new PlayerScoreSinglePlayer(user);
			user.managers.scoreManager = score;
			new SinglePlayerEndGameManager(user);
			score.EnableScore();
			EventBus.Instance.Publish(new GameChannel.StartGame(new List<Player> { user }, board.myBus, board.endGameManagerBus));

			int acePile = Enumerable.Range(1, 6).First(i => Top(board, i).Value == CardValue.ACE);
			var ace = Top(board, acePile);
			Assert.True(Move(board, ace, board.pilesTableau[acePile], board.pileFoundations[ace.Suit]));
			// Single player counts 10 points per card sent home.
			Assert.Equal(10, user.gameData.GetPlayerScore());

			board.FillFoundations();
			var result = (EndGameResultSinglePlayer)WaitForTheResult(45f);

			Assert.Equal(ResultType.Won4K, result.GetResult());
			var parts = result.GetScoreData();
			Assert.Equal(520, parts.scoreCards);
			Assert.Equal(500, parts.scoreUndoBonus);
			Assert.Equal(300, parts.scoreWrongBonus);
			Assert.InRange(result.GetSecondsPlayed(), 30, 45);
			Assert.Equal((600 - result.GetSecondsPlayed()) * 2, parts.scoreTimeBonus);
			// Cards 52 × 10 = 520, plus fixed undo and wrong-move bonuses of 500 and 300, plus the
			// time bonus of (600 - seconds) × 2. At 40 seconds that is 1120, so the total is 2440.
			Assert.Equal(520 + 500 + 300 + parts.scoreTimeBonus, result.GetLocalUserScore());
		}

		[Fact]
		public void UndoRestoresBothPilesLastMoveFirstAndACardSentHomeInATournamentStaysThere()
		{
			AddAnimationManager();
			// Two moves off face-down cards on four different piles, and an Ace on top
			Func<SolitaireBoardModel, IEnumerable<((int from, int to) a, (int from, int to) b)>> twoMoves = b =>
				Pairs().Where(p => p.from > 0 && GoesOn(Top(b, p.from), Top(b, p.to))).SelectMany(x =>
					Pairs().Where(p => p.from > 0 && GoesOn(Top(b, p.from), Top(b, p.to)) && new[] { x.from, x.to, p.from, p.to }.Distinct().Count() == 4)
						.Select(y => (x, y)));
			int id = FindShuffle(b => twoMoves(b).Any() && Enumerable.Range(0, 7).Any(i => Top(b, i).Value == CardValue.ACE));
			var user = NewPlayer(true);
			var board = Deal(user, id);
			var undo = new UndoPowerUp.UndoManager(user);
			var undoButton = new List<bool>();
			board.myBus.AddListener<BoardChannel.UndoButtonChangeState>(this, e => undoButton.Add(e.shouldBeActive));
			var (first, second) = twoMoves(board).First();
			string atStart = ShowBoard(board);

			Assert.True(Move(board, Top(board, first.from), board.pilesTableau[first.from], board.pilesTableau[first.to]));
			string afterFirst = ShowBoard(board);
			Assert.True(Move(board, Top(board, second.from), board.pilesTableau[second.from], board.pilesTableau[second.to]));
			Assert.True(undoButton.Last());

			// The last move is undone first, giving the board as it was after the first move, and
			// undo stays available.
			board.myBus.Publish(new BoardChannel.UndoActionEvent());
			Engine.Run(1f);
			Assert.Equal(afterFirst, ShowBoard(board));
			Assert.True(undoButton.Last());
			board.myBus.Publish(new BoardChannel.UndoActionEvent());
			Engine.Run(1f);
			Assert.Equal(atStart, ShowBoard(board));
			Assert.False(undo.HasAvailableMoves());
			// With both moves undone, nothing is left to undo and the button turns off.
			Assert.False(undoButton.Last());

			int acePile = Enumerable.Range(0, 7).First(i => Top(board, i).Value == CardValue.ACE);
			var ace = Top(board, acePile);
			Assert.True(Move(board, ace, board.pilesTableau[acePile], board.pileFoundations[ace.Suit]));
			// A card sent home leaves nothing to undo, and an undo request keeps the Ace in its
			// foundation.
			Assert.False(undo.HasAvailableMoves());
			board.myBus.Publish(new BoardChannel.UndoActionEvent());
			Engine.Run(1f);
			Assert.Equal(new[] { ace }, board.pileFoundations[ace.Suit].cards);
		}

		[Fact]
		public void TheHintShowsALegalMoveWhenThereIsOneAndOnlyTheDrawWhenThereIsNone()
		{
			AddAnimationManager();
			(HintState state, Hint hint) AskForAHint(SolitaireBoardModel board, Player user)
			{
				var states = new List<HintState>();
				var shown = new List<Hint>();
				board.myBus.AddListener<BoardChannel.HintStateEvent>(this, e => states.Add(e.state));
				board.myBus.AddListener<BoardChannel.HintAnimationRequestEvent>(this, e => shown.Add(e.hint));
				user.managers.hintStrategy = new HintStrategy(board);
				user.managers.hintManager = new HintManager(board.myBus, user.managers.hintStrategy);
				EventBus.Instance.Publish(new GameChannel.StartGame(new List<Player> { user }, board.myBus, board.endGameManagerBus));
				board.myBus.Publish(new BoardChannel.HintActionEvent());
				EventBus.Instance.RemoveAllListeners<GameChannel.StartGame>(user.managers.hintManager);
				return (states.Last(), shown.Single());
			}

			var withMove = NewPlayer(true);
			var board = Deal(withMove, FindShuffle(b => Pairs().Any(p => GoesOn(Top(b, p.from), Top(b, p.to)))
				&& Enumerable.Range(0, 7).All(i => Top(b, i).Value != CardValue.ACE)));
			var (state, hint) = AskForAHint(board, withMove);
			Assert.Equal(HintState.Available, state);
			Assert.Equal(HintType.CardMove, hint.GetHintType());
			Assert.Same(hint.GetSource(), board.GetPileForCard(hint.GetCard()));
			Assert.True(Move(board, hint.GetCard(), hint.GetSource(), hint.GetDestination()));

			var stuck = NewPlayer(true);
			// A deal with no tableau move: the hint is WillSurprise and points at the draw pile's
			// top card going to the discard pile.
			board = Deal(stuck, FindShuffle(b => !AnyCardMove(b)));
			(state, hint) = AskForAHint(board, stuck);
			Assert.Equal(HintState.WillSurprise, state);
			Assert.Equal(HintType.DrawCard, hint.GetHintType());
			Assert.Same(board.pileDraw.GetLastCard(), hint.GetCard());
			Assert.Same(board.pileDiscard, hint.GetDestination());
		}
	}
}
