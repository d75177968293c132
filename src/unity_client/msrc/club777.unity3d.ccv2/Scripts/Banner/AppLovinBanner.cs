/// <summary>
/// Decides whether an AppLovin interstitial entry may be offered. The entry's condition tree must
/// pass and the AppLovin SDK must report a preloaded interstitial; the requested orientation and
/// the date window are not used.
/// </summary>
public class AppLovinBanner : Banner
{
	public AppLovinBanner () {}

	public override bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation)
	{
		bool ret = this.condition.IsValid();
		// The && short-circuits, so the SDK is only asked about a preloaded interstitial once the
		// condition has already passed.
		ret = ret && AppLovin.HasPreloadedInterstitial();
		return ret;
	}
}
