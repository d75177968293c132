/*
 * Whether a card is highlighted; NOT_HIGHLIGHTED is 0, the default.
 */
namespace AlraVex {
	public enum CardHighlight {
		NOT_HIGHLIGHTED = 0,
		HIGHLIGHTED = 1
	}
}
