using Jalbelio.Events;

namespace Jalbelio.FAN
{
    /// <summary>
    /// A cross-promo slot filled by a Facebook Audience Network ad: shown when its conditions hold and FAN has the slot's
    /// kind of ad loaded (HasAd: banner, interstitial or native ad).
    /// </summary>
    public abstract class AdFANSlot : Banner
    {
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
                valid = valid && HasAd(e.instance);
            });
            EventBus.Instance.RemoveAllListeners<StickyChannel.ProviderRequestAsync<FANManager>>(this);

            return valid && hasManager;
        }

        /// <summary>Whether FAN has this slot's kind of ad loaded.</summary>
        protected abstract bool HasAd(FANManager fan);
    }
}
