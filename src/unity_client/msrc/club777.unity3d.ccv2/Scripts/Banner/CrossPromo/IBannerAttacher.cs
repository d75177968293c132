namespace CrossPromo
{
	/// <summary>
	/// What BannerViewHelper.Show hands back for the banners it put in a cross-promo slot.
	/// </summary>
	public interface IBannerAttacher
	{
	}
}
