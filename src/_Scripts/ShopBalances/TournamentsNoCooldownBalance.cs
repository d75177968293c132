/*
 * Shows the no-cooldown tournament balance as a currency view model. It takes the manager from the
 * sticky provider and reads the current amount. On each quantity update it animates the text
 * toward the manager's total when the delta is positive, and sets the text directly otherwise.
 * Pack-received events only store the start position and the daily-free flag in base fields.
 */
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    public class TournamentsWNCDBalanceVM : BaseCurrencyBalanceVM
    {
        protected TournamentWithoutCooldownManager manager;

        protected override void AttachListenersAndGetAmount()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TournamentWithoutCooldownManager>>(this, ev =>
            {
                manager = ev.instance;
                currentAmount = manager.GetAvailableFreeTournaments();
            });

            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtFreeTournamentsQuantityUpdate);

			EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.TournamentWithoutCooldown>>(this, AtTournamentsWithNoCooldownPackReceived);

            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                startPosition = Vector3.zero;
                isFromDailyFree = false;
                // A fake +200 uses a zero start position and no daily-free flag;
                // AnimationForIconsFinished fires it again, so it repeats while the test flag is
                // set in a debug build.
                AtFreeTournamentsQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(200, CurrencyUpdateSource.Debug, null));
            }
        }

        protected override void AnimationForIconsFinished()
        {
            EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.TournamentWithoutCooldown>());
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                AtFreeTournamentsQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(200, CurrencyUpdateSource.Debug, null));
            }
        }

        protected void AtFreeTournamentsQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> ev)
        {
            if (ev.quantity > 0)
            {
                // With fakePurchaseTest the target is a fixed 200 instead of the manager's stored
                // total.
                StartCoroutine(AddToQuantityText(ev.quantity, fakePurchaseTest ? 200 : manager.GetAvailableFreeTournaments(), true));
            }
            else
            {
                // Zero or negative deltas skip the animation and show the stored total at once.
                amount.text = manager.GetAvailableFreeTournaments().ToString();
            }
        }

        protected void AtTournamentsWithNoCooldownPackReceived(ShopChannel.CurrencyPackReceived<Currency.TournamentWithoutCooldown> ev)
        {
            startPosition = ev.packPosition;
            isFromDailyFree = ev.withDailyFree;
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
    }
}
