namespace AlraVex
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// A tableau fan that squeezes its offsets so the whole pile stays within maxHeight.
	/// firstCardMoreSpace keeps the top card's full face up offset (the top card is the one played most).
	/// </summary>
	public class CardPileViewBehaviourPileDynamic : CardPileViewBehaviourPile
	{
		protected float maxHeight;
		protected bool firstCardMoreSpace;
		public float cardHeight = 100f;

		public CardPileViewBehaviourPileDynamic( List<CardViewModel> cardViews, CardPileViewModel pileViewModel, float maxHeight, bool firstCardMoreSpace )
			: base( cardViews, pileViewModel )
		{
			this.maxHeight = maxHeight;
			this.firstCardMoreSpace = firstCardMoreSpace;
		}

		protected override float OffsetAfter( int i )
		{
			float offset = base.OffsetAfter( i );
			if ( firstCardMoreSpace && i == cardViews.Count - 2 )
			{
				return offset;
			}
			return offset * Squeeze();
		}

		/// <summary>1 when the fan fits, less when the offsets must shrink to fit maxHeight.</summary>
		protected float Squeeze()
		{
			if ( maxHeight <= 0f || cardViews.Count < 2 ) return 1f;
			float total = 0f;
			float kept = 0f;
			for ( int i = 0; i < cardViews.Count - 1; i++ )
			{
				float offset = base.OffsetAfter( i );
				if ( firstCardMoreSpace && i == cardViews.Count - 2 ) kept += offset;
				else total += offset;
			}
			float room = maxHeight - cardHeight - kept;
			if ( total <= 0f || total <= room ) return 1f;
			return Mathf.Max( 0f, room ) / total;
		}
	}
}
