/*
 * Simulates a rewarded-ad provider for testing. When constructed it registers itself on the event
 * bus as the IRewardedAdProvider. Callers preset the next outcome with SetNextAdSuccess,
 * SetNextAdFail or SetNoFutureAd. WatchAd announces a watch start, waits about three seconds on a
 * throwaway DOTween value tween, and then publishes a WatchEnd built from the preset fields. Those
 * fields are read only when the tween completes, so a setter called during the wait changes the
 * outcome of that watch.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.AdsFree
{
    public class RewardedAdProviderMockup : MHObject, IRewardedAdProvider
    {
        /// <summary>
        /// Starts false, so a WatchAd before any SetNextAdSuccess ends with a failed WatchEnd.
        /// </summary>
        private bool nextResult;
        private int nextRewardQuantity = 1;

        private bool hasAd = true; // show ad or not

        public RewardedAdProviderMockup()
        {
            EventBus.Instance.Publish<ProviderRequestAsync<IRewardedAdProvider>>(new ProviderRequestAsync<IRewardedAdProvider>(this));
        }

        public bool HasAd()
        {
            return hasAd;
        }

        public int GetNextRewardQuantity()
        {
            return nextRewardQuantity;
        }

        public void SetNextAdSuccess(int quantity = 1)
        {
            hasAd = true;
            nextResult = true;
            nextRewardQuantity = quantity;
            DebugLog();
        }

        public void SetNextAdFail(int quantity = 0)
        {
            hasAd = true;
            nextResult = false;
            nextRewardQuantity = quantity;
            DebugLog();
        }

        public void SetNoFutureAd()
        {
            hasAd = false;
            DebugLog();
        }

        public void WatchAd()
        {
            // After one watch, HasAd reports false until one of the SetNext setters turns it back
            // on.
            hasAd = false; // reset for no continuous ads
            EventBus.Instance.Publish(new RewardedAdChannel.WatchStart());

            Log("Fake - watched video - wait for it");
            int xxx = 0;
            // The tween animates a local counter only to get a delayed callback; 0 to 100 over 3
            // seconds stands in for the ad's playback time.
            DOTween.To(() => xxx, (x) => xxx = x, 100, 3f)
                .SetId("fake_ads_wait_" + GetHashCode())
                .OnComplete(delegate
                {
                    if (nextResult)
                    {
                        Log("Fake - watched video ad with success");
                        EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(true, nextRewardQuantity));
                    }
                    else
                    {
                        Log("Fake - watched video ad with fail - close");
                        // A failure always reports 0 reward, whatever quantity SetNextAdFail
                        // stored.
                        EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(false, 0));
                    }

                    int yyy = 0;
                    DOTween.To(() => yyy, (x2) => yyy = x2, 100, 3.5f)
                        .SetId("fake_ads_wait_" + GetHashCode())
                        .OnComplete(delegate
                        {
                        }).Play();
                }).Play();
        }

        protected void DebugLog()
        {
        }
    }
}
