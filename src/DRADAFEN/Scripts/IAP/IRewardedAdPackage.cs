namespace DRADAFEN
{
	/// <summary>
	/// A package paid by watching an ad.
	/// </summary>
	public interface IRewardedAdPackage
	{
		/// <summary>
		/// Starts the ad that pays for this package.
		/// </summary>
		void WatchAd();

		void ProductWasViewedInShop(ShopType type);
	}
}
