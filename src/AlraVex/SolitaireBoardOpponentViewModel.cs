/*
 * Mirrors an opponent's foundation piles with one placeholder card view per suit. After a deal,
 * each foundation receives a hidden ace view, which is registered in the board's card-to-view and
 * card-to-pile maps. Later, when a move touches a foundation, that suit's placeholder is hidden if
 * the model pile is empty, or shown with the pile's last card value. Moving-layer events are
 * ignored.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace AlraVex
{
	public class SolitaireBoardOpponentViewModel : SolitaireBoardViewModel
	{
        public Dictionary<CardSuit, CardPileViewModel> suitFoundations = new Dictionary<CardSuit, CardPileViewModel>(4);

        public SolitaireBoardOpponentViewModel()
        {
		}

		override public void AtAttachedMovingLayer(SolitaireChannel.AttachedMovingLayer e)
		{
		}

		override public IEnumerator GenerateCardsAfterDeal()
		{
            foreach (CardSuit suit in boardModel.pileFoundations.Keys)
            {
                // The foundation model must already have a view model in pileModelToViewModel, or
                // this lookup throws.
                suitFoundations[suit] = pileModelToViewModel[(CardPileModel)boardModel.pileFoundations[suit]];

                Card card = new Card(suit, CardValue.ACE);
                card.TurnFaceUp(false);

                CardViewModel cardView = viewPrefabs.FillCard(suitFoundations[suit].gameObject);
                cardView.AttachModel(card);

                cardView.gameObject.GetComponent<CardViewInput>().solitaireBoardBus = boardModel.myBus;
                cardView.gameObject.GetComponent<CardViewInput>().boardViewModel = this;

                // Starts hidden so that nothing shows until the foundation receives a card.
                cardView.gameObject.SetActive(false);

                suitFoundations[suit].AddCardView(cardView);
                suitFoundations[suit].ForceArrangeCards();

                cardModelToViewModel[card] = cardView;
                boardModel.cardModelToPileModel[card] = suitFoundations[suit].GetModel();
            }

			yield break;
		}
		
		override public void AtUpdateMoveCardViewsFromPileToPile(BoardChannel.UpdateMoveCardViewsFromPileToPile e)
		{
			if(e.fromPile.pileType != CardPileType.Foundation && e.toPile.pileType != CardPileType.Foundation)
			{
				return;
			}
			
			// Only the first sent card's suit is used, so sentCards must be non-empty.
			CardSuit suit = e.sentCards[0].Suit;
			
			CardViewModel topOpponentCard = suitFoundations[suit].GetFirstCardView();
			Card num1opponentCard = topOpponentCard.GetCard();

            if (boardModel.pileFoundations[suit].cards.Count == 0)
            {
                topOpponentCard.gameObject.SetActive(false);
                return;
            }
            else
            {
                CardValue finalCardValue = boardModel.pileFoundations[suit].GetLastCard().Value;
                topOpponentCard.gameObject.SetActive(true);
                // The one placeholder is relabelled instead of new views being made: a pile ending
                // in a five shows a five.
                num1opponentCard.Value = finalCardValue;
            }
		}
	}
}
