using System;

namespace Jalbelio.Base
{
    /// <summary>
    /// What the project's ad network managers share (AdMobManager, AdMobRewardedManager, FANManager): the handlers of the
    /// ad being shown, and showing an ad: when none is loaded the request ends at once through the "failed to load"
    /// handler, otherwise the loaded ad is used up and the "opening" handler is called.
    /// Handlers: loaded, failed to load, opening (shown), closed, leaving the app (clicked).
    /// </summary>
    public abstract class AdNetworkManager : MHObject
    {
        protected EventHandler onLoaded;
        protected EventHandler onFailedToLoad;
        protected EventHandler onOpening;
        protected EventHandler onClosed;
        protected EventHandler onLeavingApp;

        /// <summary>
        /// Sets the handlers of the next ad; false when no ad can be shown.
        /// </summary>
        protected bool SetCallbacks(EventHandler loaded, EventHandler failedToLoad, EventHandler opening, EventHandler closed, EventHandler leavingApp)
        {
            // Every call replaces all five handlers, including with nulls, so handlers from an
            // earlier ad are dropped.
            onLoaded = loaded;
            onFailedToLoad = failedToLoad;
            onOpening = opening;
            onClosed = closed;
            onLeavingApp = leavingApp;
            return true;
        }

        /// <summary>
        /// Shows the ad whose loaded flag is given (and clears the flag), or logs noAdMessage and calls the "failed to
        /// load" handler when there is none.
        /// </summary>
        protected void Show(ref bool loaded, string noAdMessage)
        {
            // The "failed to load" handler is called synchronously, inside Show.
            if (!loaded)
            {
                Log(noAdMessage);
                if (onFailedToLoad != null)
                {
                    onFailedToLoad(this, EventArgs.Empty);
                }
                return;
            }

            // The flag is cleared before the opening handler runs, so a Show called from that
            // handler finds no ad.
            loaded = false;
            if (onOpening != null)
            {
                onOpening(this, EventArgs.Empty);
            }
        }
    }
}
