using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
	/// <summary>
	/// Sends every card home once the game is won in all but the moves: when the tableau has no face down card left
	/// (BoardChannel.CheckFaceDownCards), it starts the auto win by itself if the player's auto win setting is on
	/// (otherwise the AutoWinButton offers it). On BoardChannel.AutoWin it sends the cards to the foundations one by one,
	/// always the lowest card a foundation is waiting for, wherever it lies.
	/// </summary>
	public class AutoWinRunner : MHMonoBehaviour
	{
		public float delayBetweenCards = 0.15f;

		protected SolitaireBoardModel board;
		protected SolitaireBoardKlondikeVM boardViewModel;
		protected bool isRunning;
		protected bool gameStopped;
		/// <summary>
		/// For each suit, the value its foundation waits for next, taken from the foundation's card
		/// count; a value above KING means the suit is complete.
		/// </summary>
		protected Dictionary<CardSuit, int> nextValue = new Dictionary<CardSuit, int>(4);

		public void AttachToBoard(SolitaireBoardModel board, SolitaireBoardKlondikeVM boardViewModel)
		{
			// The previous board's listeners are dropped before the new board is stored.
			DetachListeners();
			this.board = board;
			this.boardViewModel = boardViewModel;
			isRunning = false;
			gameStopped = false;
			board.myBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
			board.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		protected void DetachListeners()
		{
			if (board != null) {
				board.myBus.RemoveAllListeners(this);
			}
			EventBus.Instance.RemoveAllListeners(this);
		}

		protected void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
		{
			// Only one run at a time, and none once the game has begun to stop.
			if (e.hasFaceDownCards || isRunning || gameStopped) {
				return;
			}
			if (UserProfileSettings.AutoWinSetting) {
				// Published on the bus rather than started directly, so the AutoWinButton hears it
				// and hides as well.
				board.myBus.Publish(new BoardChannel.AutoWin(true));
			}
		}

		protected void AtAutoWin(BoardChannel.AutoWin e)
		{
			if (isRunning || gameStopped) {
				return;
			}
			isRunning = true;
			// Seeded from the foundations as they are now, since the player may already have sent
			// some cards home.
			foreach (KeyValuePair<CardSuit, FoundationPileModel> kv in board.pileFoundations) {
				nextValue[kv.Key] = kv.Value.cards.Count;
			}
			StartCoroutine(SendCardsHome(e.searchFaceDownCards));
		}

		/// <summary>The lowest card some foundation waits for, and the suit of that foundation.</summary>
		protected Card GetNextCard(bool searchFaceDownCards)
		{
			Card best = null;
			foreach (KeyValuePair<CardSuit, int> kv in nextValue) {
				// This suit is complete.
				if (kv.Value > (int)CardValue.KING) {
					continue;
				}
				Card card = board.GetCardBySuitAndValue(kv.Key, (CardValue)kv.Value);
				if (card == null) {
					continue;
				}
				CardPileModel pile = board.GetPileForCard(card);
				// The card is skipped while it is moving, already home or its view is still
				// flying; a later pass picks it up.
				if (pile == null || pile.pileType == CardPileType.Moving || pile.pileType == CardPileType.Foundation || card.hasViewInTransit) {
					continue;
				}
				if (!searchFaceDownCards && card.IsFaceDown()) {
					continue;
				}
				// The lowest value across all suits goes first. For example, if hearts wait for 5
				// and spades for 3, the spade 3 is sent.
				if (best == null || card.Value < best.Value) {
					best = card;
				}
			}
			return best;
		}

		protected bool AllCardsHome()
		{
			foreach (int value in nextValue.Values) {
				if (value <= (int)CardValue.KING) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sends one card every delayBetweenCards until every suit is past KING, the game stops, or
		/// nothing has been movable for 200 tries.
		/// </summary>
		protected IEnumerator SendCardsHome(bool searchFaceDownCards)
		{
			int idleTries = 0;
			while (isRunning && !gameStopped && !AllCardsHome()) {
				// While board input is disabled, wait one frame without counting it towards the
				// idle limit.
				if (boardViewModel != null && !boardViewModel.isEnabled) {
					yield return null;
					continue;
				}
				Card card = GetNextCard(searchFaceDownCards);
				if (card == null) {
					// the wanted cards are still flying; give up when nothing can move any more
					if (++idleTries > 200) {
						// With the default delay of 0.15 s, 200 idle tries is about 30 seconds
						// with nothing movable.
						break;
					}
					yield return new WaitForSeconds(delayBetweenCards);
					continue;
				}
				// A sent card resets the count, so only consecutive idle passes end the run.
				idleTries = 0;
				SendHome(card);
				yield return new WaitForSeconds(delayBetweenCards);
			}
			// Cleared on every exit, so a later AutoWin can start a new run.
			isRunning = false;
		}

		protected void SendHome(Card card)
		{
			CardPileModel fromPile = board.GetPileForCard(card);
			FoundationPileModel toPile = board.pileFoundations[card.Suit];
			CardSuit suit = card.Suit;
			// Counted before the move starts, so the next pass already looks for the following
			// card while this one is flying.
			nextValue[suit]++;

			if (board.moveWithAnimations) {
				BoardChannel.AtFinish callback = delegate (bool started) {
					// Roll back only while the counter is still past this card, so it is never
					// pushed below this card's value.
					if (!started && nextValue[suit] > (int)card.Value) {
						// no free moving pile: try this card again
						nextValue[suit] = (int)card.Value;
					}
				};
				board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(card, fromPile, toPile, BoardChannel.MoveCardSource.MAGIC, callback, false));
			} else {
				// Turned face up here because a face-down card may be sent when
				// searchFaceDownCards is set.
				card.TurnFaceUp();
				board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, fromPile, toPile, BoardChannel.MoveCardSource.MAGIC));
			}
		}

		protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			// Stops the loop at its next check; the listeners stay until StopGame.
			gameStopped = true;
			isRunning = false;
		}

		protected void AtStopGame(GameChannel.StopGame e)
		{
			gameStopped = true;
			isRunning = false;
			DetachListeners();
		}

		void OnDestroy()
		{
			DetachListeners();
		}
	}
}
