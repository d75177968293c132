namespace CrossPromo
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// The banners BannerViewHelper put in a cross-promo slot, and their views.
	/// </summary>
	public interface IBannerAttacher
	{
		List<Banner> GetBanners();

		List<GameObject> GetViews();

		/// <summary>
		/// Takes the banner views out of the slot.
		/// </summary>
		void Release();
	}
}
