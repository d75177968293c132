/*
 * Serves rewarded ads through cross-promotion interstitials in the REWARDED_IN_SHOP zone, and
 * registers itself on the event bus as the IRewardedAdProvider when constructed. WatchAd clears
 * two flags, subscribes to RewardedAdFinished and XPromoClosed, announces the start and asks the
 * cross-promo instance to show an interstitial. The order of the two events decides the WatchEnd.
 * If the ad finishes first, its result is reported. If the prompt closes while the ad is
 * unfinished, a failure with 0 reward is reported.
 */
using CrossPromo;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;

namespace Jalbelio.AdsFree
{
    public class XPromoRewardedAdProvider : MHObject, IRewardedAdProvider
    {
        public XPromoRewardedAdProvider()
        {
            EventBus.Instance.Publish(new ProviderRequestAsync<IRewardedAdProvider>(this));
        }

        public bool HasAd()
        {
            return RenlaLor.GetInstance().HasAnyValidInterstitials(MHxPromo.PlacementZone.REWARDED_IN_SHOP);
        }

        public int GetNextRewardQuantity()
        {
            return 1;
        }

        public void WatchAd()
        {
            // Both flags must be cleared before subscribing, because the handlers read them to
            // decide which of them reports the outcome.
            xpromoClosed = false;
            adFinished = false;
            EventBus.Instance.AddListener<RewardedAdChannel.RewardedAdFinished>(this, AtRewardedAdClosed);
            EventBus.Instance.AddListener<XPromoClosed>(this, AtXpromoClosed);

            EventBus.Instance.Publish(new RewardedAdChannel.WatchStart());
            RenlaLor.GetInstance().ShowAnyInterstitialType(MHxPromo.PlacementZone.REWARDED_IN_SHOP);
        }

        private bool xpromoClosed;
        private bool adFinished;

        // NOTE: when reward is closed - xpromo prompt might not be closed yet!
        private void AtRewardedAdClosed(RewardedAdChannel.RewardedAdFinished e)
        {
            adFinished = true;

            if (xpromoClosed)
            {
                Logger.Error("Rewarded ad closed after Xpromo closed!!! Rewarded success = " + e.result);
            }
            else
            {
                EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(e.result, GetNextRewardQuantity()));
            }
        }

        private void AtXpromoClosed(XPromoClosed e)
        {
            xpromoClosed = true;
            if (!adFinished)
            {
                EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(false, 0));
            }
            // This drops both subscriptions, so every WatchAd has to subscribe again.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
