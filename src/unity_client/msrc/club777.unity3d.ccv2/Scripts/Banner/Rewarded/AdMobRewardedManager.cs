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
    public class AdMobRewardedManager : AdNetworkManager
    {
        protected bool videoLoaded;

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
            return SetCallbacks(loaded, failedToLoad, opening, closed, leavingApp);
        }

        public void ShowRewardedVideo()
        {
            Show(ref videoLoaded, "AdMob: no rewarded video loaded");
        }
    }
}
