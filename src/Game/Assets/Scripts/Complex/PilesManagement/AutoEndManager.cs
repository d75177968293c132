/*
 * Moves face-up cards to their suit's foundation pile on one player's board, driven by events from
 * the board bus and the global bus. Cards landing, a card turning face up, game start and game
 * resume all lead to TryDoAutoEndMove. GetAutoEndMove picks at most one move per call. It checks a
 * given card first, then the top of the discard pile, then the top card of each tableau pile.
 * DoTheDo publishes that move as either an animated move or an instant one. Pause and resume
 * toggle isEnabled but keep the listeners, while Disable removes them.
 */
using System;
using UnityEngine;
using Jalbelio.Events;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.VersusSolitaire;

namespace AlraVex
{
	public class AutoEndManager : MHObject
	{
		protected Player player;
		protected SolitaireBoardModel board;
		/// <summary>
		/// Set by either start event and cleared in AtBeforeStopGame; pause, resume and face-turn
		/// handling act only while it is true.
		/// </summary>
		protected bool isGameStarted;
		public bool debug;
		public bool touchDisable;

		public bool isEnabled { get; private set; }
		public int triggerCount { get; private set; }

		private static BoardChannel.AtFinish un;

		/// <summary>
		/// Holds cards picked for a move until DoTheDo has published it; GetAutoEndMove skips any
		/// card in here, so the same card is not chosen twice meanwhile.
		/// </summary>
		protected List<Card> lastSentCards = new List<Card>(10);

		/// <summary>
		/// Listeners are attached only when isDefaultEnable is true; otherwise nothing reacts until
		/// Enable is called.
		/// </summary>
		public AutoEndManager(Player player, bool isDefaultEnable = true)
		{
				this.player = player;
				board = player.gameData.board;
				triggerCount = 0;

				if (isDefaultEnable)
				{
						Enable();
				}
		}

		public void Enable()
		{
				// The guard keeps listeners from being attached twice.
				if (!isEnabled)
				{
						isEnabled = true;
						AttachListeners();
				}
		}

		public void Disable()
		{
				// Checking isGameStarted too means a paused game, which has isEnabled false but
				// its listeners still attached, is still detached here.
				if (isEnabled || isGameStarted)
				{
						isEnabled = false;
						DetachListeners();
				}
		}

		private void AttachListeners()
		{
				board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);
				board.myBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AtAfterCardTurnFace);
				EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
				EventBus.Instance.AddListener<GameVersusChannel.StartGame>(this, AtStartGameVersus);
				EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
				EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
				EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}

		private void DetachListeners()
		{
				board.myBus.RemoveAllListeners(this);
				EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtStartGame(GameChannel.StartGame e)
		{
				isGameStarted = true;

				if (isEnabled)
				{
						TryDoAutoEndMove();
				}
		}

		public void AtStartGameVersus(GameVersusChannel.StartGame e)
		{
				isGameStarted = true;

				if (isEnabled)
				{
						TryDoAutoEndMove();
				}
		}

		public void AtPauseGame(GameChannel.PauseGame e)
		{
				if (isGameStarted)
				{
						isEnabled = false;   //without Disable() to conserve the listeners
				}
		}

		public void AtResumeGame(GameChannel.ResumeGame e)
		{
				if (isGameStarted)
				{
						isEnabled = true;   //without Enable() to conserve the listeners
						// Events during the pause were ignored because isEnabled was false, so the
						// whole board is checked at once.
						TryDoAutoEndMove();
				}
		}

		public void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
				try {
						Disable();
						isGameStarted = false;
				} catch (Exception ex) {
						Debug.LogException(ex);
				}
		}

		public void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
				// Only the last card of the group that arrived is tried directly; if it can't
				// move, the discard and tableau scan still runs.
				TryDoAutoEndMove(e.cards[e.cards.Count-1]);
		}

		public void AtAfterCardTurnFace(BoardChannel.AfterCardTurnFace e)
		{
				if (!isGameStarted)
				{
						return;
				}

				// Turns on moving, draw or foundation piles never trigger a move.
				if (e.pile.pileType == CardPileType.Moving ||
				    e.pile.pileType == CardPileType.Deck_Draw ||
				    e.pile.pileType == CardPileType.Foundation) {
						return;
				}

				if (e.card.IsFaceDown())
				{
						return;
				}

				if (e.card.hasViewInTransit)
				{
						return;
				}

				// Only a pile's top card can go to a foundation, so a card lower down triggers the
				// full board scan instead.
				bool isLastCard = e.pile.GetLastCard() == e.card;

				if (isLastCard)
				{
						TryDoAutoEndMove(e.card);
				}
				else
				{
						TryDoAutoEndMove();
				}
		}

		///<summary>
		///This gets called from more places, if a specificCard is given, it will just try for that one. Otherwise it will try for every card of the board
		///</summary>
		public void TryDoAutoEndMove(Card specificCard = null)
		{
				if (!isEnabled)
				{
						return;
				}
			
				AutoEndMove move = GetAutoEndMove(specificCard);

				if (move != null)
				{
						DoTheDo(move, delegate(bool wasSuccess) {
								//nothing do do here...
						});
				}
		}

		private AutoEndMove GetAutoEndMove(Card specificCard) 
		{
				// A given card that can't move does not end the search; control falls through to
				// the discard and tableau checks.
				if (specificCard != null)
				{
						CardPileModel fromPile = board.cardModelToPileModel[specificCard];
						// Foundations are indexed by suit, so each card has exactly one target
						// pile.
						CardPileModel toPile = board.pileFoundations[specificCard.Suit];
						bool ableToMove = specificCard.IsFaceUp()
								&& ! specificCard.hasViewInTransit
								&& board.cardRules.CanAddCards(specificCard, toPile)
								&& ! lastSentCards.Contains(specificCard);
						
						if (ableToMove)
						{
								lastSentCards.Add(specificCard);
								if (debug)
								{
										Log("AEND", "send " + specificCard + " from specificCard to foundation");
								}
								return new AutoEndMove(specificCard, fromPile, toPile);
						}
						else
						{
								if (debug)
								{								
										Log("AEND", "refused " + specificCard + " from specificCard to foundation " + specificCard.IsFaceUp() + specificCard.hasViewInTransit + board.cardRules.CanAddCards(specificCard, toPile) + lastSentCards.Contains(specificCard));
								}
						}
				}

				// Only the top discard card is considered.
				if (board.pileDiscard.GetCardsCount() > 0) 
				{
						Card card = board.pileDiscard.GetLastCard();
						CardPileModel fromPile = board.pileDiscard;
						CardPileModel toPile = board.pileFoundations[card.Suit];
						bool ableToMove = card.IsFaceUp() 
								&& ! card.hasViewInTransit
								&& board.cardRules.CanAddCards(card, toPile)
								&& ! lastSentCards.Contains(card);
								
						if (ableToMove)
						{
								lastSentCards.Add(card);
								if (debug)
								{
										Log("AEND", "send " + card + " from discard to foundation");
								}
								return new AutoEndMove(card, fromPile, toPile);
						}
				}

				// Piles are checked in list order and the first movable top card wins; if piles 2
				// and 5 both show a playable card, pile 2's moves now and later calls handle pile
				// 5.
				foreach (var pileintableau in board.pilesTableau)
				{
						if (pileintableau.GetCardsCount() <= 0)
						{
								continue;
						}
						
						
						Card card = pileintableau.GetLastCard();
						CardPileModel fromPile = pileintableau;
						CardPileModel toPile = board.pileFoundations[card.Suit];
						bool ableToMove = card.IsFaceUp()
								&& ! card.hasViewInTransit
								&& board.cardRules.CanAddCards(card, toPile)
								&& ! lastSentCards.Contains(card);
						
						if (ableToMove)
						{
								lastSentCards.Add(card);
								if (debug)
								{
										Log("AEND", "send " + card + " from pile to foundation");
								}
								return new AutoEndMove(card, fromPile, toPile);
						}
				}

				//can't do anything :(
				return null;
		}

		private void DoTheDo(AutoEndMove move, BoardChannel.AtFinish moveCardAnimationCallback)
		{
				// Counts published moves, as reported by ToString.
				triggerCount ++;

				// Only the animated event carries the callback; the instant move publishes without
				// one.
				if (board.moveWithAnimations)
				{
						board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(move.card, move.fromPile, move.toPile, BoardChannel.MoveCardSource.AUTO_END, moveCardAnimationCallback));
				}
				else
				{
						board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(move.card, move.fromPile, move.toPile, BoardChannel.MoveCardSource.AUTO_END));
				}

				// Taking the card out after publishing lets it be chosen again if a later call
				// finds it still movable.
				lastSentCards.Remove(move.card);
		}

		public override string ToString()
		{
				return "AutoEnd for " + player + " triggered " + triggerCount + " times";
		}
	}

	/// <summary>
	/// Holds one chosen move: the card, the pile it leaves and the foundation it goes to.
	/// </summary>
	internal class AutoEndMove
	{
			public Card card;
			public CardPileModel fromPile;
			public CardPileModel toPile;
			public AutoEndMove(Card card, CardPileModel fromPile, CardPileModel toPile)
			{
					this.card = card;
					this.fromPile = fromPile;
					this.toPile = toPile;
			}
	}
}
