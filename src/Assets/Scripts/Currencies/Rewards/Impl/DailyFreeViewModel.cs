/*
 * Shows a free daily currency package in a pooled shop tile. On init it displays the first
 * product's quantity along with a singular or plural localized currency name. A click publishes a
 * throttled PurchaseStart for the package. ReleaseObject clears the package, throttle, click
 * listeners, lock and bus subscriptions before returning the object to the pool.
 */
using DRADAFEN;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlraVex
{
    public class DailyFreeViewModel : BasePackageVM, IPoolRelease
    {
        private FreeMagicCooldown rewardDaily;
        public Text currency_name;
        public string currency_text_singular;
        public string currency_text_plural;

        protected override void MySpecialInit()
        {
            // Without a quantity label, packageQunatity is not filled in here either.
            if (quantity != null)
            {
                packageQunatity = package.GetFirstProduct().GetQuantity();
                quantity.text = packageQunatity.ToString();
                if (currency_name != null)
                {
                    // Only exactly 1 picks the singular key; 0 or 2 and more pick the plural one.
                    if (packageQunatity == 1)
                    {
                        currency_name.text = Language.Get(currency_text_singular);
                    }
                    else
                    {
                        currency_name.text = Language.Get(currency_text_plural);
                    }
                }
            }
        }
        #region IPoolRelease

        public void AttachPackage(CurrencyPackage package)
        {
            this.package = package;
            Init();
        }


        protected override void BuyProduct()
        {
            if (package == null)
            {
                return;
            }

            // Any non-empty lock string blocks the claim, and ReleaseObject resets it to empty.
            if (clickLock.Length > 0)
            {
                Logger.Info("Ignore click on buy - because we have lock " + clickLock);
                return;
            }

            if (callback == null)
            {
                callback = new ThrottleCallback(delegate { EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package)); }, "ClaimDailyFreeMagic");
                callback.throttleTime = 1;
            }

            callback.Trigger();
        }

        public void ReleaseObject()
        {
            packSeperator.SetActive(true);
            package = null;
            // Cleared so the next package attached after reuse gets a fresh throttle.
            callback = null;
            buyButton.onClick.RemoveAllListeners();
            clickableArea.onClick.RemoveAllListeners();
            clickLock = string.Empty;

            initialized = false;

            EventBus.Instance.RemoveAllListeners(this);

            PoolManager.ReleaseObject(gameObject);
        }

        #endregion
    }
}
