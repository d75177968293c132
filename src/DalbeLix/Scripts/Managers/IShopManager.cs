using DRADAFEN;

namespace AlraVex
{
	/// <summary>
	/// Decides which shop opens and remembers the last one opened; announced as a sticky provider.
	/// </summary>
	public interface IShopManager
	{
		ShopType GetValidShopToOpen();

		bool CanOpenConvertShopDuringRound();

		ShopModel GetLastOpenedShop();
	}
}
