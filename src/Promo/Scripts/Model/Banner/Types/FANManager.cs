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
    public class FANManager : BelriLin
    {
        protected bool interstitialLoaded;
        protected bool bannerLoaded;
        protected bool nativeAdLoaded;

        protected EventHandler onLoaded;
        protected EventHandler onFailedToLoad;
        protected EventHandler onOpening;
        protected EventHandler onClosed;
        protected EventHandler onLeavingApp;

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
            onLoaded = loaded;
            onFailedToLoad = failedToLoad;
            onOpening = opening;
            onClosed = closed;
            onLeavingApp = leavingApp;
            return true;
        }

        /// <summary>
        /// Shows the loaded interstitial over the given modal.
        /// </summary>
        public void ShowInterstitial(GameObject host)
        {
            if (!interstitialLoaded)
            {
                Log("FAN: no interstitial loaded");
                if (onFailedToLoad != null)
                {
                    onFailedToLoad(this, EventArgs.Empty);
                }
                return;
            }

            interstitialLoaded = false;
            if (onOpening != null)
            {
                onOpening(this, EventArgs.Empty);
            }
        }
    }
}
