namespace AlraVex {
	/// <summary>Card ranks, Ace lowest. NONE means "no card" (a card hint that has nothing to show).</summary>
	public enum CardValue {
		ACE = 0,
		TWO = 1,
		THREE = 2,
		FOUR = 3,
		FIVE = 4,
		SIX = 5,
		SEVEN = 6,
		EIGHT = 7,
		NINE = 8,
		TEN = 9,
		JACK = 10,
		QUEEN = 11,
		KING = 12,
		NONE = 13
	}
}
