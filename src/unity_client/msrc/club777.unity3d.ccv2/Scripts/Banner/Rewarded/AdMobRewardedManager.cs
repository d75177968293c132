using System;
using Jalbelio.AdsFree;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.AdMob.Rewarded
{
    /// <summary>
    /// The project's side of AdMob rewarded videos (sticky provider). This build has no ad network: no video is ever
    /// loaded, and a show request ends at once through the "failed to load" handler.
    /// Handlers: loaded, failed to load, opening (shown), closed (args: RewardedAdResultEventArgs), leaving the app.
    /// </summary>
    public class AdMobRewardedManager : BelriLin
    {
        protected bool videoLoaded;

        protected EventHandler onLoaded;
        protected EventHandler onFailedToLoad;
        protected EventHandler onOpening;
        protected EventHandler onClosed;
        protected EventHandler onLeavingApp;

        public AdMobRewardedManager()
        {
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AdMobRewardedManager>(this));
        }

        public bool HasRewardedVideo()
        {
            return videoLoaded;
        }

        public bool AddRewardedVideoCallbacks(EventHandler loaded, EventHandler failedToLoad, EventHandler opening, EventHandler closed, EventHandler leavingApp)
        {
            onLoaded = loaded;
            onFailedToLoad = failedToLoad;
            onOpening = opening;
            onClosed = closed;
            onLeavingApp = leavingApp;
            return true;
        }

        public void ShowRewardedVideo()
        {
            if (!videoLoaded)
            {
                Log("AdMob: no rewarded video loaded");
                if (onFailedToLoad != null)
                {
                    onFailedToLoad(this, EventArgs.Empty);
                }
                return;
            }

            videoLoaded = false;
            if (onOpening != null)
            {
                onOpening(this, EventArgs.Empty);
            }
        }
    }
}
