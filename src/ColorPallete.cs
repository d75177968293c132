namespace Jalbelio.Tower {
	/// <summary>
	/// Which color of a TowerColorPalette a TowerColorPalletBrush paints with.
	/// </summary>
	public enum ColorPallete {
		Stair,
		BackLight,
		BackDark,
		BackBottom,
		C1,
		C2
	}
}
