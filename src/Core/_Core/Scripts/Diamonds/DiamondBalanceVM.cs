using UnityEngine;
using DRADAFEN;
using Jalbelio.Events;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Base;

using AlraVex;
using CrossPromo;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Diamonds
{
    /// <summary>
    /// Visual reference for the users diamond balance. This will show the current value for their diamonds balance, and show the animation of them gaining diamonds.
    /// </summary>
    public class DiamondBalanceVM : BaseCurrencyBalanceVM
    {
        /// <summary>
        /// Diamond Manager reference to handle currency modifications
        /// </summary>
        private DiamondsManager diamondsManager;

        /// <summary>
        /// Adds all the MH Event listeners for the diamond currency balance.
        /// </summary>
        protected override void AttachListenersAndGetAmount()
        {

            //Get the diamond manager
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DiamondsManager>>(this, ev =>
            {
                // The amount read just below needs diamondsManager to be set by this callback
                // before AddListener returns.
                diamondsManager = ev.instance;
            });

            //get the current gems amount
            currentAmount = diamondsManager.GetAvailableDiamonds();

            //update quantity request  directly from currency manager
            EventBus.Instance.AddListener<UpdateCurrencyQuantity<Currency.Diamonds>>(this, AtDiamondsQuantityUpdate);

            //to know after an IAP, the tournmanetChannel and purchase
            EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.Diamonds>>(this, AtDiamondsPackReceived);
            EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.PiggyBank>>(this, AtPiggyBankPackReceived);

            // This debug path runs only when the fake purchase flag is on and the build is a debug
            // build. It simulates a 200-diamond update with no pack position and no daily-free
            // flag.
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                startPosition = Vector3.zero;
                isFromDailyFree = false;
                AtDiamondsQuantityUpdate(new UpdateCurrencyQuantity<Currency.Diamonds>(200, CurrencyUpdateSource.Debug, null));
            }
        }


        /// <summary>
        /// At diamonds pack received.
        /// </summary>
        /// <param name="e">Sent event from DailyFree or ShopCallback modules.</param>
        protected void AtDiamondsPackReceived(ShopChannel.CurrencyPackReceived<Currency.Diamonds> e)
        {
            startPosition = e.packPosition;
            isFromDailyFree = e.withDailyFree;
        }

        /// <summary>
        /// At piggy bank pack received.
        /// </summary>
        /// <param name="e">Sent event from PossitiveRequestManagerMHModule.</param>
        protected void AtPiggyBankPackReceived(ShopChannel.CurrencyPackReceived<Currency.PiggyBank> e)
        {
            startPosition = e.packPosition;
            isFromDailyFree = e.withDailyFree;
        }

        /// <summary>
        /// At diamonds quantity update from the CurrencyMaangerMHModule.
        /// </summary>
        /// <param name="updateEv">User-defined currency update event to initiate currency updates to the Users balance</param>
        protected void AtDiamondsQuantityUpdate(UpdateCurrencyQuantity<Currency.Diamonds> updateEv)
        {
            // While a purchase is in progress, quantity updates are dropped. The text only catches
            // up on a later update.
            if (purchaseInprogress)
            {
                return;
            }
            // QuestsV2 updates animate without waiting for a start position. Every other source
            // waits for one.
            if (updateEv.source == CurrencyUpdateSource.QuestsV2)
            {
                UpdateTheCurrencyUI(false);
            }
            else
            {
                UpdateTheCurrencyUI(true);
            }            
        }

        /// <summary>
        /// Callback for finishing the floating magic icons animation.
        /// </summary>
        protected override void AnimationForIconsFinished()
        {
            // The interstitial is shown only when the gain came from the daily free pack and a
            // valid interstitial exists for that zone.
            if (isFromDailyFree && RenlaLor.GetInstance().HasAnyValidInterstitials(MHxPromo.PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE))
            {
                RenlaLor.GetInstance().ShowAnyInterstitialType(MHxPromo.PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE);
            }

            // Both flags are reset so the next animation does not inherit this one's origin.
            isFromDailyFree = false;
            isFromConversion = false;

            EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>(false));

            // In the debug mode, each finished animation triggers another fake 200 update, so the
            // animation repeats.
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                AtDiamondsQuantityUpdate(new UpdateCurrencyQuantity<Currency.Diamonds>(200, CurrencyUpdateSource.Debug, null));
            }
        }

        /// <summary>
        /// diamond Quantity Texts are updated based on the events sent by the Currency Manager.
        /// </summary>
        protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
        {
            // The displayed text is the baseline, so it must hold a plain integer or int.Parse
            // throws. For example, a display of 150 with 200 available animates +50.
            int visualValueOnDisplay = int.Parse(amount.text);
            int actualValue = diamondsManager.GetAvailableDiamonds();
            int amountToAdd = actualValue - visualValueOnDisplay;

            if (amountToAdd == 0)
            {
                return;
            }
            else if (amountToAdd > 0)
            {
                // In fake purchase mode the target is always 200, whatever the manager reports.
                StartCoroutine(AddToQuantityText(amountToAdd, fakePurchaseTest ? 200 : diamondsManager.GetAvailableDiamonds(), waitForStartPosition));
            }
            else
            {
                //amountToAdd is negative here, so actualValue must be less than visualValueOnDisplay
                currentAmount = diamondsManager.GetAvailableDiamonds();
                // Decreases skip the animation and jump straight to the new value.
                amount.text = currentAmount.ToString();
            }
        }

        private void OnDestroy()
        {
            // Listeners are removed so a destroyed view no longer receives bus events.
            RemoveListeners();
        }
    }
}
