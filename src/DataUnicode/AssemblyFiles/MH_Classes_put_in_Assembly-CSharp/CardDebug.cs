/*
 * Static lookup tables that turn suits and values into short symbols, used by the card ToString
 * methods (for example "Q♦"), and suits into lowercase words. Callers read them through the
 * indexer, so a suit or value missing from a table throws.
 */
using System.Collections.Generic;
using AlraVex;

namespace AlraVex
{
	public static class CardDebug
	{
		public static Dictionary<CardSuit, string> CardSuitText = new Dictionary<CardSuit, string>() {
			{ CardSuit.SPADE, "♠"},
			{ CardSuit.DIAMOND, "♦" },
			{ CardSuit.HEART, "♥" },
			{ CardSuit.CLUB, "♣" }
		};

		/// <summary>
		/// Ten is written "10", the only value text longer than one character.
		/// </summary>
		public static Dictionary<CardValue, string> CardValueText = new Dictionary<CardValue, string>() {
			{ CardValue.ACE, "A" },
			{ CardValue.TWO, "2" },
			{ CardValue.THREE, "3" },
			{ CardValue.FOUR, "4" },
			{ CardValue.FIVE, "5" },
			{ CardValue.SIX, "6" },
			{ CardValue.SEVEN, "7" },
			{ CardValue.EIGHT, "8" },
			{ CardValue.NINE, "9" },
			{ CardValue.TEN, "10" },
			{ CardValue.JACK, "J" },
			{ CardValue.QUEEN, "Q" },
			{ CardValue.KING, "K" }
		};

		public static Dictionary<CardSuit, string> CardSuitVerbose = new Dictionary<CardSuit, string>() {
			{ CardSuit.SPADE, "spade"},
			{ CardSuit.DIAMOND, "diamond" },
			{ CardSuit.HEART, "heart" },
			{ CardSuit.CLUB, "club" }
		};
	}
}
