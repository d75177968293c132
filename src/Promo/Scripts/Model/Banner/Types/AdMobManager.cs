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
    public class AdMobManager : BelriLin
    {
        public class BannerData
        {
            public string adUnitId;
        }

        protected bool interstitialLoaded;
        protected BannerData bannerData;

        protected EventHandler onLoaded;
        protected EventHandler onFailedToLoad;
        protected EventHandler onOpening;
        protected EventHandler onClosed;
        protected EventHandler onLeavingApp;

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
            onLoaded = loaded;
            onFailedToLoad = failedToLoad;
            onOpening = opening;
            onClosed = closed;
            onLeavingApp = leavingApp;
            return true;
        }

        public void ShowInterstitial()
        {
            if (!interstitialLoaded)
            {
                Log("AdMob: no interstitial loaded");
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
