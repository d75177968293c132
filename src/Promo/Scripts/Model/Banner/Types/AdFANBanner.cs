namespace Jalbelio.FAN
{
    /// <summary>
    /// A cross-promo slot filled by a Facebook Audience Network banner: shown when its conditions hold and FAN has one loaded.
    /// </summary>
    public class AdFANBanner : AdFANSlot
    {
        public AdFANBanner()
        {
        }

        protected override bool HasAd(FANManager fan)
        {
            return fan.HasBanner();
        }
    }
}
