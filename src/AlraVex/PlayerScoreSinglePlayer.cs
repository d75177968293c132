using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Single player score, by the SingleScoreMHModule rules: fundation_multiplier points per card sent to a foundation,
	/// from_foundation_penalty per card the player takes back (an undo gives back exactly what the move earned or cost),
	/// and, when all cards are home, the bonuses for no undo, no wrong move and every second under the bonus time.
	/// Each game's score starts from zero; moves count once EnableScore was called (the deal does not score).
	/// </summary>
	public class PlayerScoreSinglePlayer : PlayerScoreBase, IPlayerScore
	{
		protected SingleScoreMHModule module;
		protected PlayerScoreSinglePlayerData data = new PlayerScoreSinglePlayerData();

		protected bool scoreEnabled;
		protected bool undoUsed;
		protected bool wrongMoveMade;
		protected bool bonusesGiven;

		public PlayerScoreSinglePlayer(Player player) : base(player)
		{
			module = GetMHModule<SingleScoreMHModule>();
			AttachListeners();
			Reset(); // the player's score and cards sent are kept from the last game
		}

		#region Rules
		/// <summary>
		/// This is static so GetMaxTotalScoreCards can use it. It falls back to 10 without the
		/// module, making the card maximum 52 * 10 = 520.
		/// </summary>
		protected static int CardPoints()
		{
			var m = GetMHModule<SingleScoreMHModule>();
			return m != null ? m.fundation_multiplier.AsInt : 10;
		}

		/// <summary>
		/// The penalty is added as it is (default -15), so a module value must be negative to cost
		/// points.
		/// </summary>
		protected int FromFoundationPenalty()
		{
			return module != null ? module.from_foundation_penalty.AsInt : -15;
		}

		protected int NoUndoBonus()
		{
			return module != null ? module.no_undo_bonus.AsInt : 500;
		}

		protected int NoWrongBonus()
		{
			return module != null ? module.no_wrong_bonus.AsInt : 300;
		}

		/// <summary>
		/// With the defaults, 450 seconds played gives (600 - 450) * 2 = 300. Playing over the
		/// maximum gives 0, never a negative bonus.
		/// </summary>
		protected int TimeBonus(int secondsPlayed)
		{
			int maxSeconds = module != null ? module.max_seconds_timer_for_bonus.AsInt : 600;
			int perSecond = module != null ? module.second_bonus_timer.AsInt : 2;
			return Math.Max(0, maxSeconds - secondsPlayed) * perSecond;
		}

		/// <summary>The card points of a game where every card went home once and never came back.</summary>
		public static int GetMaxTotalScoreCards()
		{
			return 52 * CardPoints();
		}
		#endregion

		#region Listeners
		protected void AttachListeners()
		{
			if (board != null) {
				board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
				board.myBus.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndo);
				board.myBus.AddListener<BoardChannel.TouchCardFailed>(this, AtWrongTouch);
				board.myBus.AddListener<BoardChannel.MoveCardFromPileToPileFailed>(this, AtWrongMove);
				board.myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
			}
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		protected void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			bool toFoundation;
			// Moves for which CrossesFoundation is false change neither CardsSent nor the score.
			if (!CrossesFoundation(e, out toFoundation)) {
				return;
			}
			bool isUndo = e.moveCardSource == BoardChannel.MoveCardSource.UNDO;
			int count = e.cards.Count;

			if (toFoundation) {
				// CardsSent counts even before EnableScore, because only AddCardsScore checks
				// scoreEnabled.
				player.gameData.CardsSent += count;
				// An undo puts back a card the player took from the foundation: the penalty is given back.
				AddCardsScore(count * (isUndo ? -FromFoundationPenalty() : CardPoints()), e.cards);
				// This fires each time the count reaches the deck size. After an undo and a resend
				// it fires again, and bonusesGiven keeps the bonuses to one per game.
				if (player.gameData.CardsSent == board.deckModel.GetItemsCount()) {
					board.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
				}
			} else {
				// For example, undoing the sending of one card costs -10 with the default card
				// points.
				player.gameData.CardsSent -= count;
				// An undo takes back a card the player sent home: its points are taken back.
				AddCardsScore(count * (isUndo ? -CardPoints() : FromFoundationPenalty()), e.cards);
			}
		}

		protected void AtUndo(BoardChannel.UndoActionEventValid e)
		{
			// Undos and wrong moves before EnableScore do not cost the bonuses.
			if (scoreEnabled) {
				undoUsed = true;
			}
		}

		protected void AtWrongTouch(BoardChannel.TouchCardFailed e)
		{
			if (scoreEnabled) {
				wrongMoveMade = true;
			}
		}

		protected void AtWrongMove(BoardChannel.MoveCardFromPileToPileFailed e)
		{
			if (scoreEnabled) {
				wrongMoveMade = true;
			}
		}

		/// <summary>All cards home: the end of game bonuses.</summary>
		protected void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
		{
			if (!scoreEnabled || bonusesGiven) {
				return;
			}
			bonusesGiven = true;
			int oldScore = player.gameData.GetPlayerScore();
			data.scoreUndoBonus = undoUsed ? 0 : NoUndoBonus();
			data.scoreWrongBonus = wrongMoveMade ? 0 : NoWrongBonus();
			// Without a board timer, 0 seconds are counted and the full time bonus is given (1200
			// with the defaults).
			int secondsPlayed = player.gameData.boardTimer != null ? player.gameData.boardTimer.GetSecondsPlayed() : 0;
			data.scoreTimeBonus = TimeBonus(secondsPlayed);
			// The bonus is tied to no card, so the list is empty and isBonus marks the event.
			PublishScore(oldScore, new List<Card>(), true);
		}
		#endregion

		protected void AddCardsScore(int points, List<Card> cards)
		{
			// Zero points publish nothing.
			if (!scoreEnabled || points == 0) {
				return;
			}
			// The old total is read before data changes, so the event carries both the old and the
			// new score.
			int oldScore = player.gameData.GetPlayerScore();
			data.scoreCards += points;
			PublishScore(oldScore, cards, false);
		}

		protected void PublishScore(int oldScore, List<Card> cards, bool isBonus)
		{
			int newScore = data.GetTotal();
			player.gameData.SetPlayerScore(newScore);
			// The player's score is always set, but the event is published only when the total
			// changed and a board exists.
			if (newScore != oldScore && board != null) {
				board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(newScore, oldScore, player, cards, isBonus));
			}
		}

		/// <summary>From now on the moves score (called once the board is dealt).</summary>
		public void EnableScore()
		{
			scoreEnabled = true;
		}

		public PlayerScoreSinglePlayerData GetScoreData()
		{
			return data;
		}

		/// <summary>Makes the no undo bonus available again.</summary>
		public void ResetBonusFlagUndo()
		{
			undoUsed = false;
		}

		/// <summary>Makes the no wrong move bonus available again.</summary>
		public void ResetBonusFlagWrong()
		{
			wrongMoveMade = false;
		}

		/// <summary>
		/// scoreEnabled is not cleared, so a reset game keeps scoring moves. The drop to zero is
		/// published as a normal score update.
		/// </summary>
		public void Reset()
		{
			int oldScore = player.gameData.GetPlayerScore();
			data.Clear();
			undoUsed = false;
			wrongMoveMade = false;
			bonusesGiven = false;
			player.gameData.CardsSent = 0;
			PublishScore(oldScore, new List<Card>(), false);
		}
	}
}
