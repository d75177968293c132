/*
 * Keeps the on-screen piggy bank balance in step with the piggy bank manager. It starts from the
 * stored quantity minus the latest round reward, so that reward can be animated in later. A
 * pack-received event stores where an animation should start and arms a one-shot flag. The next
 * update that raises the balance uses that flag to animate the difference. Any update that lowers
 * the balance rewrites the text at once.
 */
using AlraVex;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.Currency;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.PiggyBank;
using UnityEngine;

public class PiggyBankBalanceVM : BaseCurrencyBalanceVM
{

    /// <summary>
    /// Armed by a pack-received event and cleared by the next increase, which it lets animate;
    /// without it, increases are not shown.
    /// </summary>
    private bool packReceived;
    /// <summary>
    /// Filled by the manager's provider event and read for every balance calculation here.
    /// </summary>
    private PiggyBankManager piggyBankManager;

    protected override void AttachListenersAndGetAmount()
    {
        EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankManager>>(this, delegate(ProviderRequestAsync<PiggyBankManager> ev)
        {
            piggyBankManager = ev.instance;
        });
        // Depends on the manager having already arrived through the listener above. For example,
        // with 15 stored and a last reward of 3, the view starts at 12, leaving the 3 to be
        // animated.
        currentAmount = Mathf.Max(0, piggyBankManager.GetAvailablePiggyBankQuantity() - piggyBankManager.GetLastPiggyBankRewardQuantity());
        EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>>(this, AtPiggyBankQuantityUpdate);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>>(this, AtPiggyBankVisualQuantityUpdate);
        EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.PiggyBank>>(this, AtPiggyBankPackReceived);
        // Debug builds with the fake purchase test replay an update right away, and the animation
        // target is then forced to 200.
        if (fakePurchaseTest && Debug.isDebugBuild)
        {
            startPosition = Vector3.zero;
            isFromDailyFree = false;
            AtPiggyBankQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(200, CurrencyUpdateSource.Debug));
        }
    }

    protected void AtPiggyBankPackReceived(ShopChannel.CurrencyPackReceived<Currency.PiggyBank> e)
    {
        packReceived = true;
        startPosition = e.packPosition;
        isFromDailyFree = e.withDailyFree;
    }

    protected void AtPiggyBankQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank> updateEv)
    {
        if (purchaseInprogress)
        {
            return;
        }

        // Quest rewards animate without waiting for a start position; all other sources wait.
        if (updateEv.source == CurrencyUpdateSource.QuestsV2)
        {
            UpdateTheCurrencyUI(false);
        }
        else
        {
            UpdateTheCurrencyUI(true);
        }
    }

    protected void AtPiggyBankVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank> updateEv)
    {
        if (purchaseInprogress)
        {
            return;
        }

        if (updateEv.source == CurrencyUpdateSource.QuestsV2)
        {
            UpdateTheCurrencyUI(false);
        }
        else
        {
            UpdateTheCurrencyUI(true);
        }
    }

    protected override void AnimationForIconsFinished()
    {
        isFromDailyFree = false;
        isFromConversion = false;
        EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.PiggyBank>(false));
        if (fakePurchaseTest && Debug.isDebugBuild)
        {
            AtPiggyBankQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(200, CurrencyUpdateSource.Debug));
        }
    }

    /// <summary>
    /// Compares the displayed number with the stored one, so amount.text must hold a plain integer.
    /// With 10 shown and 13 stored, the difference is 3: if a pack was received, 3 is animated up
    /// to 13; if not, nothing changes. A negative difference is written straight to the text.
    /// </summary>
    protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
    {
        int shownQuantity = int.Parse(amount.text);
        int difference = piggyBankManager.GetAvailablePiggyBankQuantity() - shownQuantity;
        if (difference == 0)
        {
            return;
        }
        if (difference > 0)
        {
            if (packReceived)
            {
                packReceived = false;
                StartCoroutine(AddToQuantityText(difference, fakePurchaseTest ? 200 : piggyBankManager.GetAvailablePiggyBankQuantity(), waitForStartPosition));
                return;
            }
        }
        else
        {
            currentAmount = piggyBankManager.GetAvailablePiggyBankQuantity();
            amount.text = currentAmount.ToString();
        }
    }

    private void OnDestroy()
    {
        RemoveListeners();
    }
}
