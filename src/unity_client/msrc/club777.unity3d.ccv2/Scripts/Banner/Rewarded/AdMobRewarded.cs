/// <summary>
/// Decides whether the AdMob rewarded entry can be shown. It returns false for an expired entry,
/// otherwise combines the condition result with the rewarded manager's video availability.
/// </summary>
public class AdMobRewarded : Banner
{
	public AdMobRewarded () { }

    public override bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation)
	{
		if(this.IsExpired()){ return false; }

		bool ret = this.condition.IsValid();

		// Registers a listener on the sticky provider channel for the rewarded manager, keyed by
		// this object. The lambda captures ret and ANDs in HasRewardedVideo, so it changes the
		// returned value only if it runs before the return below.
		Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.Rewarded.AdMobRewardedManager>>(this, (Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.Rewarded.AdMobRewardedManager> e) => {
			ret = ret && e.instance.HasRewardedVideo();
		});

		return ret;
	}
}
