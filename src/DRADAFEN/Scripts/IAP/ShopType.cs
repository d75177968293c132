namespace DRADAFEN
{
	/// <summary>
	/// The shops a package can be offered in.
	/// </summary>
	public enum ShopType
	{
		/// <summary>
		/// defaultShop is listed first, so it is the value of an unset ShopType.
		/// </summary>
		defaultShop,
		zeroShop,
		welcomeShop,
		newGameShop,
		narrowLoss,
		convertDuringRound,
		upsell,
		sale
	}
}
