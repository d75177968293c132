namespace Jalbelio.FAN
{
    /// <summary>
    /// A cross-promo slot filled by a Facebook Audience Network interstitial: shown when its conditions hold and FAN has one loaded.
    /// </summary>
    public class AdFANInterstitial : AdFANSlot
    {
        public AdFANInterstitial()
        {
        }

        protected override bool HasAd(FANManager fan)
        {
            return fan.HasInterstitial();
        }
    }
}
