/*
 * Reports whether an AdMob banner may show: false once expired, else the condition's result, which
 * a listener on the AdMob provider channel ANDs with whether banner data exists.
 */
using static CrossPromo.MHxPromo;
using Jalbelio.Events;
using Jalbelio.AdMob;

public class AdMobBanner : Banner
{
    public AdMobBanner()
    {

    }

    override public bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation)
    {
        if (this.IsExpired()) return false;

        bool valid = condition.IsValid();
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AdMobManager>>(this, (StickyChannel.ProviderRequestAsync<AdMobManager> e) => {
            valid = valid && e.instance.GetBannerData() != null;
        });

        Log("CanShow=" + valid);
        return valid;
    }
}
