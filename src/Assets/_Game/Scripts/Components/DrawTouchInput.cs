/*
 * Turns a click on a pile into board events. The first click builds a callback that is throttled
 * to 0.2 s, and every click triggers it. On each trigger the callback reads the pile type and card
 * count: a draw pile asks for a deck reset, an empty tableau adds a king hint, and an empty
 * foundation adds an ace hint of its suit. RemoveCardHint publishes the matching removal once the
 * pile has card views again; CardPileViewModel.UpdateDrawFunction calls it when tableau or
 * foundation piles gain cards.
 */
namespace AlraVex
{
	using Jalbelio.Base;
	using UnityEngine.EventSystems;

	public class DrawTouchInput : MHMonoBehaviour, IPointerClickHandler
	{
		public CardPileViewModel pileViewModel;
		public SolitaireBoardKlondikeVM boardViewModel;

		protected ThrottleCallback eventTrigger;
		/// <summary>
		/// Both the add and the remove hint events use this suit, so the two events carry the same
		/// card.
		/// </summary>
		private CardSuit kingHintCardSuit = CardSuit.CLUB;

		public void OnPointerClick( PointerEventData e )
		{
			if ( eventTrigger == null )
			{
				eventTrigger = new ThrottleCallback( () =>
					{
						if ( pileViewModel.GetModel().pileType == CardPileType.Deck_Draw )
						{
							// No reset happens if the model refuses; touchCardBlockers must also
							// be zero before the event is published.
							if ( !boardViewModel.getModel().CanDoDeckReset( true ) ) return;
							if ( boardViewModel.touchCardBlockers == 0 )
							{
								boardViewModel.getModel().myBus.Publish<BoardChannel.DeckReset>(
									new BoardChannel.DeckReset( BoardChannel.MoveCardSource.PLAYER_INPUT, false )
								);
							}
						}
						else if ( pileViewModel.GetModel().pileType == CardPileType.Tableau && pileViewModel.GetCardViewCount() == 0 )
						{
							var toHintCard = new CardHint( kingHintCardSuit, CardValue.KING );
							var pos = gameObject.transform;
									
							boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.AddCardHint>(
								new SolitaireBoardCardHintChannel.AddCardHint(toHintCard, pos, pileViewModel.GetModel())
							);							
						}
						else if ( pileViewModel.GetModel().pileType == CardPileType.Foundation && pileViewModel.GetCardViewCount() == 0 )
						{
							var fPile = (FoundationPileModel)pileViewModel.GetModel();
							var toHintCard = new CardHint( fPile.SuitType, CardValue.ACE );
							// Set on both the add and the remove hint events so that they match.
							toHintCard.fromFoundation = true;
							var pos = gameObject.transform;

							boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.AddCardHint>(
								new SolitaireBoardCardHintChannel.AddCardHint(toHintCard, pos, pileViewModel.GetModel())
							);

						}
					}, "DrawTouchInput"
				);
				eventTrigger.throttleTime = 0.2f;
			}
			eventTrigger.Trigger();
		}
		public void RemoveCardHint()
		{
			if ( pileViewModel.GetModel().pileType == CardPileType.Tableau && pileViewModel.GetCardViewCount() != 0 )
			{
				var toHintCard = new CardHint( kingHintCardSuit, CardValue.KING );
				boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.RemoveCardHint>(
					new SolitaireBoardCardHintChannel.RemoveCardHint(toHintCard, pileViewModel.GetModel())
				);
			}
			else if ( pileViewModel.GetModel().pileType == CardPileType.Foundation && pileViewModel.GetCardViewCount() != 0 )
			{
				var fPile = (FoundationPileModel)pileViewModel.GetModel();
				var toHintCard = new CardHint( fPile.SuitType, CardValue.ACE );
				toHintCard.fromFoundation = true;

				boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.RemoveCardHint>(
					new SolitaireBoardCardHintChannel.RemoveCardHint(toHintCard, pileViewModel.GetModel())
				);

			}
		}
	}
}
