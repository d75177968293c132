namespace AlraVex {
	/// <summary>The four suits; values are contiguous from 0 (used as array indexes).</summary>
	public enum CardSuit {
		CLUB = 0,
		DIAMOND = 1,
		HEART = 2,
		SPADE = 3
	}
}
