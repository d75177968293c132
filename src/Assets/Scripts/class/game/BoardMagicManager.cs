/*
 * Handles MagicActionEvent on the board bus. If any tableau pile has blocked cards, it picks the
 * lowest-value blocked card not already in transit and moves it to its suit's foundation or to the
 * discard pile. With animations on, it only marks the card and publishes
 * WhichCardWillMoveWithMagic; otherwise it publishes MoveCardsFromPileToPile itself. init must run
 * before any event arrives, because it binds the board the listeners use. StopGame detaches all
 * listeners.
 */
using System;
using UnityEngine;

namespace AlraVex
{
	public class BoardMagicManager : Jalbelio.Base.MHObject
	{
		protected SolitaireBoardModel board;

		public BoardMagicManager ()
		{
		}

		public void init (Player player)
		{
			board = player.gameData.board;

			AttachListeners();
		}

		public virtual void AttachListeners ()
		{
			board.myBus.AddListener<BoardChannel.MagicActionEvent>(this, 				 AtMagicAction		  );

			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		/// <summary>
		/// The optional callback receives true when magic was used and false otherwise.
		/// </summary>
		public virtual void AtMagicAction (BoardChannel.MagicActionEvent actionEv)
		{
			if (CanUseMagic())
			{
				UseMagic ();
				if(actionEv.callback != null)
					actionEv.callback(true);
			}
			else if(actionEv.callback != null)
				actionEv.callback(false);

		}

		/// <summary>
		/// Returns true as soon as one tableau pile has a blocked card; a tableau with none gives
		/// false.
		/// </summary>
		public bool CanUseMagic()
		{
			foreach(CardPileModel tab in board.pilesTableau)
			{
				if (tab.GetBlockedCards().Count != 0)
					return true;
			}
			return false;
		}

		public void UseMagic ()
		{

			// CanUseMagic can be true while every blocked card is in transit; then this is null
			// and the exception below is thrown.
			Card cardForMagic = this.GetNextCardForMagic();
			//this will happen if we got a magic even when it is not possible
			if (cardForMagic ==  null)
				throw new UnityException("Either no available card to use at magic button press");
			
			CardPileModel fromPile = board.cardModelToPileModel[cardForMagic];
			CardSuit suit =  cardForMagic.Suit;
			Logger.Info("UseMagic  - found card "+cardForMagic.ToString()+" in pile "+fromPile.ToString());
			
			// In this class, only the non-animated path below clears this flag again.
			cardForMagic.ignoreArrangeCardForMagicCard = true;
			if(board.moveWithAnimations)
			{
				cardForMagic.hasViewInTransit = true;
				board.myBus.Publish(new BoardChannel.WhichCardWillMoveWithMagic(cardForMagic, fromPile, suit));
			}
			else
			{
				UseMagicWithoutAnimation(cardForMagic, fromPile, suit);
			}
				
		}
		
		public Card GetNextCardForMagic()
		{
			Card currentCard = null;
			foreach (CardPileModel tab in board.pilesTableau)
			{
				foreach (Card unlockedCard in tab.GetBlockedCards())
				{
					//if we haven't found a card yet OR if this card is lower rank
					if (currentCard == null || unlockedCard.Value < currentCard.Value)
					{
						// A card in transit is skipped and leaves the current pick unchanged.
						if (unlockedCard.hasViewInTransit)
							Log ("Magic", "tried to move a card that is already in transit?!?!?");
						else
							currentCard = unlockedCard;
					}
				}
			}
			if (currentCard == null)
				Logger.Warn ("Magic will be disabled - no unlocked cards in tableau found.");
			return currentCard;
		}

		private void UseMagicWithoutAnimation (Card card, CardPileModel fromPile, CardSuit suit)
		{
			card.TurnFaceUp();
			
			CardPileModel toPile = null;
			// Uses the suit's foundation if the rules accept the card there; otherwise the card
			// goes to discard.
			if (board.cardRules.CanAddCards (card, board.pileFoundations [suit]))
				toPile = board.pileFoundations [suit];
			else
				toPile = board.pileDiscard;
			
			board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, fromPile, toPile, BoardChannel.MoveCardSource.MAGIC));
			card.ignoreArrangeCardForMagicCard = false;

		}

		public void AtStopGame (GameChannel.StopGame e)
		{
			try
			{
				// Any failure during removal is logged and not rethrown.
				RemoveListeners();
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
		}

		private void RemoveListeners()
		{
			board.myBus.RemoveAllListeners(this);
			Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
