namespace AlraVex {
	/// <summary>A new card lies face down until the deal turns it.</summary>
	public enum CardFace {
		FACEDOWN = 0,
		FACEUP = 1
	}
}
