using System;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.FAN
{
    /// <summary>
    /// The project's side of the Facebook Audience Network (sticky provider). This build has no ad network: nothing is
    /// loaded, no ad is shown, and a show request ends at once through the "failed to load" handler.
    /// Handlers: loaded, failed to load, opening (shown), closed, leaving the app (clicked).
    /// </summary>
    public class FANManager : AdNetworkManager
    {
        protected bool interstitialLoaded;
        protected bool bannerLoaded;
        protected bool nativeAdLoaded;

        public FANManager()
        {
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<FANManager>(this));
        }

        public bool HasInterstitial()
        {
            return interstitialLoaded;
        }

        public bool HasBanner()
        {
            return bannerLoaded;
        }

        public bool HasNativeAd()
        {
            return nativeAdLoaded;
        }

        public bool AddInterstitialCallbacks(EventHandler loaded, EventHandler failedToLoad, EventHandler opening, EventHandler closed, EventHandler leavingApp)
        {
            return SetCallbacks(loaded, failedToLoad, opening, closed, leavingApp);
        }

        /// <summary>
        /// Shows the loaded interstitial over the given modal.
        /// </summary>
        public void ShowInterstitial(GameObject host)
        {
            Show(ref interstitialLoaded, "FAN: no interstitial loaded");
        }
    }
}
