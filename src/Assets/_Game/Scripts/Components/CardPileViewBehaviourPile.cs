namespace AlraVex
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// A tableau fan: each card sits lower than the one under it, face down cards closer together than face up ones.
	/// </summary>
	public class CardPileViewBehaviourPile : ICardPileViewBehaviour
	{
		public float faceDownOffset = 12f;
		public float faceUpOffset = 30f;

		protected List<CardViewModel> cardViews;
		protected CardPileViewModel pileViewModel;

		public CardPileViewBehaviourPile( List<CardViewModel> cardViews, CardPileViewModel pileViewModel )
		{
			this.cardViews = cardViews;
			this.pileViewModel = pileViewModel;
		}

		public void Reset()
		{
			cardViews = new List<CardViewModel>();
		}

		public virtual void ArrangeCardViews()
		{
			float y = 0f;
			for ( int i = 0; i < cardViews.Count; i++ )
			{
				if ( cardViews[i] == null ) continue;
				cardViews[i].transform.localPosition = new Vector3( 0f, -y, 0f );
				cardViews[i].transform.SetSiblingIndex( i );
				y += OffsetAfter( i );
			}
		}

		public virtual Vector3 GetNextVisibleCardLocalPosition()
		{
			float y = 0f;
			for ( int i = 0; i < cardViews.Count; i++ )
			{
				y += OffsetAfter( i );
			}
			return new Vector3( 0f, -y, 0f );
		}

		/// <summary>The distance between card i and the card on it.</summary>
		protected virtual float OffsetAfter( int i )
		{
			var card = cardViews[i] != null ? cardViews[i].GetCard() : null;
			return card != null && card.IsFaceUp() ? faceUpOffset : faceDownOffset;
		}
	}
}
