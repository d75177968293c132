/*
 * Drives a pooled shop tile for free daily coins that switches between a claimable state and a
 * countdown state. On init it gets the coin manager's daily cooldown through an event-bus provider
 * request, hooks the cooldown timer's status and tick events, and listens for the reward-claimed
 * event so it can return to the countdown. Ticks format the remaining time as a clock, and a
 * Finished status switches back to the claimable state. A claim goes through a throttled
 * PurchaseStart event. ReleaseObject unhooks everything before handing the object back to the
 * pool.
 */
using DRADAFEN;
using Jalbelio.Coins;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Timers;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalbelio.Currencies.Rewards
{
    public class DailyFreeCoinsVM : BasePackageVM, IPoolRelease
    {
        private FreeCoinsCooldown rewardDaily;
        public GameObject[] buyElementsParent;
        public GameObject[] cooldownElementsParent;
        public Text countdownText;

        public RawImage packImage;
        public Texture[] intervalImages;

        protected override void MySpecialInit()
        {
            // The null check below expects this handler to have run before AddListener returns.
            // That means the coin manager must already be available, or init throws.
            EventBus.Instance.AddListener<ProviderRequestAsync<CoinManager>>(this, delegate(ProviderRequestAsync<CoinManager> ev)
            {
                rewardDaily = ev.instance.GetDailyCooldown();
                rewardDaily.GetTimer().StatusChanged.AddListener(AtCountdownStatusChanged);
                rewardDaily.GetTimer().StepChanged.AddListener(AtCountdownTick);
            });

            if (rewardDaily == null)
            {
                throw new UnityException("DailyFreeCoinsVM does not have FreeCoinsCooldown");
            }

            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown>>(this,
                AtPurchaseEnd);

            // A positive stored quantity means coins are waiting, so the claim UI shows; zero
            // shows the countdown.
            if (rewardDaily.GetQuantity() > 0)
            {
                SwitchToShopState();
            }
            else
            {
                SwitchToCountdownState();
            }
        }

        public void SwitchToCountdownState()
        {
            foreach (var go in buyElementsParent)
            {
                go.SetActive(false);
            }

            foreach (var go in cooldownElementsParent)
            {
                go.SetActive(true);
            }

            UpdateQuantity();
        }

        public void SwitchToShopState()
        {
            foreach (var go in buyElementsParent)
            {
                go.SetActive(true);
            }

            foreach (var go in cooldownElementsParent)
            {
                go.SetActive(false);
            }

            UpdateQuantity();
        }

        protected void UpdateQuantity()
        {
            // With nothing accrued the tile shows one interval's worth: 0 stored and 50 per
            // interval displays 50. Otherwise it shows the stored amount.
            if (rewardDaily.GetQuantity() == 0)
            {
                quantity.text = rewardDaily.GetCoinsPerInterval().ToString();
                packageQunatity = rewardDaily.GetCoinsPerInterval();
            }
            else
            {
                quantity.text = rewardDaily.GetQuantity().ToString();
                packageQunatity = rewardDaily.GetQuantity();
            }

            // The available-interval count indexes intervalImages directly, so the array needs an
            // entry for every count from 0 up to the maximum the cooldown can reach.
            packImage.texture = intervalImages[rewardDaily.GetAvailableIntervals()];
            packImage.SetNativeSize();
        }

        protected void AtCountdownTick(SmarterCountdown counter)
        {
            // Times of 3600 or more use the hour format and anything below uses minutes and
            // seconds, so 3725 gets h:M:S and 1800 gets m:S.
            if (counter.GetCurrentTime() >= 3600)
            {
                countdownText.text = counter.GetCurrentStepAsClock("h:M:S");
            }
            else
            {
                countdownText.text = counter.GetCurrentStepAsClock("m:S");
            }
        }

        protected void AtCountdownStatusChanged(SmarterCountdown.Status newStatus)
        {
            if (newStatus == SmarterCountdown.Status.Finished)
            {
                SwitchToShopState();
            }
        }

        #region IPoolRelease

        public void AttachPackage(DailyFreeCoinPackage package)
        {
            this.package = package;
            Init();
        }

        protected override void BuyProduct()
        {
            if (package == null)
            {
                throw new UnityException("BuyProduct but has no package attached " + gameObject.name);
            }

            // The throttle is created once and reused, so taps that land within its 1-unit
            // throttle time produce a single PurchaseStart.
            if (callback == null)
            {
                // The delegate reads the package field when it fires, not when it is created, so
                // it uses whatever package is attached at that moment.
                callback = new ThrottleCallback(delegate { EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package)); }, "ClaimDailyFreeCoins");
                callback.throttleTime = 1;
            }

            callback.Trigger();
        }


        protected void AtPurchaseEnd(CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown> ev)
        {
            // After a claim the coins are gone, so the tile returns to the countdown and
            // UpdateQuantity shows the per-interval amount.
            SwitchToCountdownState();
        }


        private void DetachListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
            buyButton.onClick.RemoveListener(BuyProduct);
            clickableArea.onClick.RemoveListener(BuyProduct);
            // These two lines need rewardDaily to still be set, which is why ReleaseObject calls
            // this before clearing the field.
            rewardDaily.GetTimer().StatusChanged.RemoveListener(AtCountdownStatusChanged);
            rewardDaily.GetTimer().StepChanged.RemoveListener(AtCountdownTick);
        }

        public void ReleaseObject()
        {
            DetachListeners();
            rewardDaily = null;
            initialized = false;
            package = null;
            if (packSeperator != null)
            {
                packSeperator.SetActive(true);
            }

            // The object goes back to the pool last, after every subscription is removed, so a
            // reused tile carries no old listeners.
            PoolManager.ReleaseObject(gameObject);
        }

        #endregion
    }
}
