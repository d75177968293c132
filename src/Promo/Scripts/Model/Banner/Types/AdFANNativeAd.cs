namespace Jalbelio.FAN
{
    /// <summary>
    /// A cross-promo slot filled by a Facebook Audience Network native ad: shown when its conditions hold and FAN has one loaded.
    /// </summary>
    public class AdFANNativeAd : AdFANSlot
    {
        public AdFANNativeAd()
        {
        }

        protected override bool HasAd(FANManager fan)
        {
            return fan.HasNativeAd();
        }
    }
}
