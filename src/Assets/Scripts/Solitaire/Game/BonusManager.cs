using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
	/// <summary>
	/// Shared by the players of one match: remembers which player sent each card (suit and value) to a foundation first.
	/// The first sender of a card earns the "sent first" bonus.
	/// </summary>
	public class BonusManager : MHObject
	{
		/// <summary>
		/// Keyed by suit and value, so each card of the deck has at most one first sender.
		/// </summary>
		protected Dictionary<int, Player> firstSenders = new Dictionary<int, Player>(52);

		public BonusManager()
		{
		}

		public void Init(List<Player> players)
		{
			firstSenders.Clear();
		}

		protected static int Key(Card card)
		{
			// For example, suit 2 with value 7 gives 207; keys stay distinct while card values are
			// below 100.
			return (int)card.Suit * 100 + (int)card.Value;
		}

		/// <summary>True (and the card is now the player's) when nobody sent this card home before.</summary>
		public bool ClaimSentFirst(Player player, Card card)
		{
			int key = Key(card);
			// Every later sender gets false, including the player who already holds the card.
			if (firstSenders.ContainsKey(key)) {
				return false;
			}
			firstSenders[key] = player;
			return true;
		}

		/// <summary>The card left the player's foundation: if the player had it first, the bonus is free again. True when it was the player's.</summary>
		public bool ReleaseSentFirst(Player player, Card card)
		{
			int key = Key(card);
			Player owner;
			// A claim held by another player stays in place.
			if (firstSenders.TryGetValue(key, out owner) && owner == player) {
				firstSenders.Remove(key);
				return true;
			}
			return false;
		}

	}
}
