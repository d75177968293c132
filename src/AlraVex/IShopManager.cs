using DRADAFEN;

namespace AlraVex
{
	/// <summary>
	/// Decides which shop opens; announced as a sticky provider.
	/// </summary>
	public interface IShopManager
	{
		/// <summary>
		/// Returns which shop should open now, judged from the current user state.
		/// </summary>
		ShopType GetValidShopToOpen();
	}
}
