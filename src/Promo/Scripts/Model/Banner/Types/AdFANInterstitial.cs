using Jalbelio.Events;

namespace Jalbelio.FAN
{
    /// <summary>
    /// A cross-promo slot filled by a Facebook Audience Network ad: shown when its conditions hold and FAN has one loaded.
    /// </summary>
    public class AdFANInterstitial : Banner
    {
        public AdFANInterstitial()
        {
        }

        public override bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation)
        {
            if (IsExpired())
            {
                return false;
            }

            bool valid = condition.IsValid();
            bool hasManager = false;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FANManager>>(this, (StickyChannel.ProviderRequestAsync<FANManager> e) =>
            {
                hasManager = true;
                valid = valid && e.instance.HasInterstitial();
            });
            EventBus.Instance.RemoveAllListeners<StickyChannel.ProviderRequestAsync<FANManager>>(this);

            return valid && hasManager;
        }
    }
}
