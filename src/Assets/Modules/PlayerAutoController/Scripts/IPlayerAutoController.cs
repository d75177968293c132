using System;
using System.Collections.Generic;

namespace AlraVex
{
	/// <summary>
	/// Plays a player's board on its own (AI opponents, the single player helper): the strategies call these moves.
	/// </summary>
	public interface IPlayerAutoController
	{
		Player GetPlayer();

		int GetCardsSentToFoundation();

		void MoveCards(List<Card> cards, CardPileModel fromPile, CardPileModel toPile, Action callback = null);

		void SetStuck(bool newStuckValue, Action callback = null);

		void ResetDeck(bool forceReset = false, Action callback = null);

		void UseMagicAtChance(int chance, Action callback = null);

		void DrawCard(Action callback = null);

		void Enable();

		void Disable();

		void Start();

		void Stop();
	}
}
