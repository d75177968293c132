/*
 * Describes one suggested action and can only be built through its four static factories, since
 * every constructor is private. A Magic hint carries only its type and a ResetDeck hint adds a
 * source pile, while DrawCard and CardMove hints carry the card, the source and the destination.
 * No method of this class changes the fields after construction.
 */
using Jalbelio.Base;
using UnityEngine;
using AlraVex;

namespace HintPowerUp
{
	public class Hint : MHObject
	{
		protected HintType type;
		protected CardPileModel pileDestination;
		protected CardPileModel pileSource;
		protected Card cardToMove;

		private Hint(HintType type)
		{
			this.type = type;
		}

		private Hint(HintType type, CardPileModel pileSource)
		{
			this.type = type;
			this.pileSource = pileSource;
		}

		private Hint(HintType type, Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			this.type = type;
			cardToMove = card;
			this.pileDestination = pileDestination;
			this.pileSource = pileSource;
		}

		public HintType GetHintType()
		{
			return type;
		}

		public CardPileModel GetDestination()
		{
			return pileDestination;
		}

		public CardPileModel GetSource()
		{
			return pileSource;
		}

		public Card GetCard()
		{
			return cardToMove;
		}

		public static Hint GetMagicHint()
		{
			return new Hint(HintType.Magic);
		}

		public static Hint GetDeckResetHint(CardPileModel pileSource)
		{
			return new Hint(HintType.ResetDeck, pileSource);
		}

		public static Hint GetDrawHint(Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			return new Hint(HintType.DrawCard, card, pileSource, pileDestination);
		}

		public static Hint GetCardHint(Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			return new Hint(HintType.CardMove, card, pileSource, pileDestination);
		}

		/// <summary>
		/// A Magic hint prints "Hint: Magic source=null dest=null", and for card hints the card's
		/// text follows the type with no separator.
		/// </summary>
		public override string ToString()
		{
			string hintString = "Hint: " + type;

			switch (type)
			{
				case HintType.CardMove:
				case HintType.DrawCard:
					hintString += cardToMove;
					break;
			}

			// Null piles print as "null", so hints without piles can still be logged.
			hintString += " source=" + (pileSource != null ? pileSource.pileType.ToString() : "null");
			hintString += " dest=" + (pileDestination != null ? pileDestination.pileType.ToString() : "null");

			return hintString;
		}
	}
}
