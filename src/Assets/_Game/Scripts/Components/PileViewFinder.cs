namespace AlraVex
{

	public class PileViewFinder
	{
		/// <summary>
		/// Gets the destination pile (cardPileModel) of the CardView based on pileSource and card.
		/// If supposed to go in foundation, this card must be the last card of its pile!
		/// A Moving Pile Model is replaced by the pile its cards came from
		/// </summary>
		/// <returns>The pile solution for card view.</returns>
		/// <param name="board">Board.</param>
		/// <param name="pileSource">Pile source.</param>
		/// <param name="card">Card.</param>
		public static CardPileModel GetPileSolutionForCardView(SolitaireBoardModel board, CardPileModel pileSource, Card card)
		{
			// For a moving pile, FromPileModel must be set, because the rest of the search uses
			// the original source.
			if (pileSource.pileType == CardPileType.Moving)
			{
				pileSource = ((MovingPileModel)pileSource).FromPileModel;
			}
			if (pileSource.pileType == CardPileType.Deck_Draw)
			{
				// Cards from the draw pile always go to discard, with no rule check.
				return board.pileDiscard;
			}
			// Foundations are tried first, and only when the card is the top card of its source
			// pile. Otherwise the first tableau that accepts the card wins.
			foreach (CardPileModel foundation in board.pileFoundations.Values)
			{
				if (foundation == pileSource)
				{
					continue;
				}
				if ( !board.cardRules.CanAddCards(card, foundation) ) continue;
				bool isRoot = card == pileSource.GetLastCard();
				if (isRoot)
				{
					return foundation;
				}
			}
			foreach (CardPileModel tableau in board.pilesTableau)
			{
				if (tableau == pileSource)
				{
					continue;
				}
				if ( !board.cardRules.CanAddCards(card, tableau) ) continue;
				return tableau;
			}
			//nowhere to fit
			return null;
		}
	}
}
