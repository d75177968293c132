namespace DRADAFEN
{
	/// <summary>
	/// A package handed out without paying (daily free, rewarded ad).
	/// </summary>
	public interface IFreePackage
	{
		/// <summary>
		/// Tells a DailyFree package from an AdsReward one.
		/// </summary>
		IFreePackageType GetFreeType();

		void ProductWasViewedInShop(ShopType type);

		string GetSku();

		IAPProduct GetFirstProduct();
	}
}
