using System;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.AdMob
{
    /// <summary>
    /// The project's side of the AdMob network (sticky provider): it holds the loaded interstitial and banner, and the
    /// handlers of the ad being shown. This build has no ad network, so nothing is ever loaded: no ad is shown and a
    /// show request ends at once through the "failed to load" handler.
    /// Handlers: loaded, failed to load, opening (shown), closed, leaving the app (clicked).
    /// </summary>
    public class AdMobManager : AdNetworkManager
    {
        public class BannerData
        {
            public string adUnitId;
        }

        protected bool interstitialLoaded;
        protected BannerData bannerData;

        public AdMobManager()
        {
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AdMobManager>(this));
        }

        public bool HasInterstitial()
        {
            return interstitialLoaded;
        }

        public BannerData GetBannerData()
        {
            return bannerData;
        }

        /// <summary>
        /// Sets the handlers of the next interstitial; false when no interstitial can be shown.
        /// </summary>
        public bool AddInterstitialCallbacks(EventHandler loaded, EventHandler failedToLoad, EventHandler opening, EventHandler closed, EventHandler leavingApp)
        {
            return SetCallbacks(loaded, failedToLoad, opening, closed, leavingApp);
        }

        public void ShowInterstitial()
        {
            Show(ref interstitialLoaded, "AdMob: no interstitial loaded");
        }
    }
}
