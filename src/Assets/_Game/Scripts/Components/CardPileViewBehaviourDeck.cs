/*
 * Lays out a pile whose cards all share one spot: each view moves to the pile origin and takes its
 * list index as its draw order, so the last card in the list is drawn on top.
 */
namespace AlraVex
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>All cards stacked on the same spot (draw, discard, foundations).</summary>
	public class CardPileViewBehaviourDeck : ICardPileViewBehaviour
	{
		protected List<CardViewModel> cardViews;
		protected CardPileViewModel pileViewModel;

		public CardPileViewBehaviourDeck( List<CardViewModel> cardViews, CardPileViewModel pileViewModel )
		{
			this.cardViews = cardViews;
			this.pileViewModel = pileViewModel;
		}

		public void Reset()
		{
			cardViews = new List<CardViewModel>();
		}

		public void ArrangeCardViews()
		{
			for ( int i = 0; i < cardViews.Count; i++ )
			{
				// A null slot is skipped but its index still counts, so each card's draw order
				// stays equal to its list position.
				if ( cardViews[i] == null ) continue;
				cardViews[i].transform.localPosition = Vector3.zero;
				cardViews[i].transform.SetSiblingIndex( i );
			}
		}

		public Vector3 GetNextVisibleCardLocalPosition()
		{
			return Vector3.zero;
		}
	}
}
