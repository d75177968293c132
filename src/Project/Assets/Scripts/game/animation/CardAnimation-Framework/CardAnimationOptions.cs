/*
 * Inspector settings for one card animation: card count and order, fade mode and timing, the delay
 * between cards, and whether cards stop on their path.
 */
using UnityEngine;

namespace Jalbelio.CardAnimations {
	public class CardAnimationOptions : MonoBehaviour {
		public enum FadeMode {
			None,
			Single,
			All,
			AllWhilePlaying
		}

		public bool stopCardsOnPath;
		public int cardCount = 52;

		public CardOrder cardOrder;
		public FadeMode fadeMode = FadeMode.Single;
		public float fadeDelay = 1.0f;
		public float fadeDuration = 0.2f;

		public float delayBetweenCards = 0.1f;

		public enum CardOrder {
			Suite,
			Value
		}
	}
}
