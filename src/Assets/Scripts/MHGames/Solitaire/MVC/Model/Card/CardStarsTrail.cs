/*
 * Whether a card's stars trail shows; disabled is 0, the default.
 */
namespace AlraVex {
	public enum CardStarsTrail {
		STARS_TRAIL_DISABLED = 0,
		STARS_TRAIL_ENABLED = 1
	}
}
