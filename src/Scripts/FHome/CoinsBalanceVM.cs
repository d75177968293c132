/*
 * Shows the coin balance in two text fields and switches between a countdown panel and a plain
 * panel according to the daily free-coin cooldown. Nothing works until the CoinManager arrives
 * through its provider event; that handler hooks the cooldown timer, fills both texts and picks
 * the panel. Bus events then drive the rest: quantity updates animate or set the texts,
 * pack-received events set where the icon animation starts, and a claimed free reward brings the
 * countdown back. When the icon animation finishes, a notice goes back on the bus.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Timers;
using Jalbelio.Currencies;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Coins
{
  public class CoinsBalanceVM : BaseCurrencyBalanceVM
	{
		private CoinManager coinManager;
		public Text secondAmount;

		public GameObject timerSlide;
		public GameObject noTimerSlide;
		public Text timerText;

		public bool forceNoTimer;

		protected override void AttachListenersAndGetAmount()
		{
            // Runs when the CoinManager publishes itself as a provider. Until then coinManager is
            // null, so any handler below that reads it depends on this one having run first.
            EventBus.Instance.AddListener<ProviderRequestAsync<CoinManager>>(this, (ProviderRequestAsync<CoinManager> e) =>
            {
                coinManager = e.instance;
                coinManager.GetDailyCooldown().GetTimer().StepChanged.AddListener(AtCountdownTick);
                coinManager.GetDailyCooldown().GetTimer().StatusChanged.AddListener(AtCountdownStatusChanged);

                currentAmount = coinManager.GetAvailableCoins();
                amount.text = currentAmount.ToString();
                secondAmount.text = currentAmount.ToString();

                if (!forceNoTimer)
                {
                    // A cooldown quantity of 0 shows the countdown panel; any other quantity shows
                    // the plain panel.
                    ChangeState(coinManager.GetDailyCooldown().GetQuantity() == 0);
                }
                else
                {
                    ChangeState(false);
                }
            });

            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>>(this, AtCoinQuantityUpdate);
            EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.Coins>>(this, AtCoinPackReceived);
            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Currencies.Rewards.FreeCoinsCooldown>>(this, AtDailyFreeClaimed);
        }

		protected override void AnimationForIconsFinished()
		{
            if (!gameObject.activeSelf)
            {
                return;
            }
            // The event carries the negation of isFromDailyFree, so a pack bought with the daily
            // free flag set reports false.
            EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Coins>(!isFromDailyFree));

            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                // In debug builds with fakePurchaseTest set, a second +200 update is fed through
                // the same path once the animation ends.
                AtCoinQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>(200, CurrencyUpdateSource.Debug, null));
            }
		}

		protected void AtCoinQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins> updateEv)
		{
			// While a purchase is in progress, updates are dropped here, and the texts keep their
			// old value until a later update.
			if (purchaseInprogress)
			{
				return;
			}

			// QuestsV2 updates animate without waiting for the start position; every other source
			// waits.
			if (updateEv.source == CurrencyUpdateSource.QuestsV2)
			{
				UpdateTheCurrencyUI(false);
			}
			else
			{
				UpdateTheCurrencyUI(true);
			}
		}

		protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
		{
			// The old balance is read back from the shown text, so that text must always hold a
			// plain integer. Example: the text shows 40 and the manager holds 55, so the
			// difference is 15, and 15 is animated up to a target of 55.
			var prevAmount = int.Parse(amount.text);
			var newAmount = coinManager.GetAvailableCoins() - prevAmount;

            if (newAmount == 0)
            {
                return;
            }

			if (newAmount > 0)
			{
                if (gameObject.activeSelf)
                {
					// With fakePurchaseTest set, the animation's target is 200 rather than the
					// stored balance.
					StartCoroutine(AddToQuantityText(newAmount, fakePurchaseTest ? 200 : coinManager.GetAvailableCoins(), waitForStartPosition));
                }
                else
                {
                    // Unity cannot start a coroutine on an inactive GameObject, so an inactive
                    // view writes the new value straight to both texts.
                    amount.text = coinManager.GetAvailableCoins().ToString();
                    secondAmount.text = coinManager.GetAvailableCoins().ToString();
                }
			}
			else
			{
				// Decreases are never animated; both texts jump to the new balance.
				amount.text = coinManager.GetAvailableCoins ().ToString ();
                secondAmount.text = coinManager.GetAvailableCoins().ToString();
			}
		}

		protected void AtCoinPackReceived(ShopChannel.CurrencyPackReceived<Currency.Coins> e)
		{
			// Stored before the quantity update comes in. CoinManager publishes the pack event
			// before the update for by-name updates, so the animation starts from the pack's
			// position.
			startPosition = e.packPosition;
			isFromDailyFree = e.withDailyFree;
		}

		public void ChangeState(bool showTimer)
        {
			timerSlide.SetActive(showTimer);
			noTimerSlide.SetActive(!showTimer);
        }

		protected void AtCountdownTick(SmarterCountdown counter)
		{
			// Values of 3600 and above use the format with hours, and lower values use minutes and
			// seconds.
			if (counter.GetCurrentTime() >= 3600)
			{
				timerText.text = counter.GetCurrentStepAsClock("h:M:S");
			} else {
				timerText.text = counter.GetCurrentStepAsClock("m:S");
			}
		}

		protected void AtCountdownStatusChanged(SmarterCountdown.Status newStatus)
        {
			if (newStatus == SmarterCountdown.Status.Finished)
            {
				// A finished countdown swaps back to the plain panel. Other status changes leave
				// the panels as they are.
				ChangeState(false);
			}
		}

        private void AtDailyFreeClaimed(CurrenciesChannel.RewardWasClaimed<Currencies.Rewards.FreeCoinsCooldown> e)
        {
            if (!forceNoTimer)
            {
                // Claiming the free coins restarts the wait, so the countdown panel returns unless
                // forceNoTimer holds.
                ChangeState(true);
            }
        }

		private void OnDestroy()
		{
			// The timer listeners are added to the cooldown timer itself and not to the bus, so
			// they are removed here, apart from RemoveListeners.
			coinManager.GetDailyCooldown().GetTimer().StepChanged.RemoveListener(AtCountdownTick);
			coinManager.GetDailyCooldown().GetTimer().StatusChanged.RemoveListener(AtCountdownStatusChanged);
            RemoveListeners();
		}
	}
}
