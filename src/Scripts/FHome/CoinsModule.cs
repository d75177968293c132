/*
 * Keeps the coin balance in player prefs under one key and answers coin requests arriving on the
 * event bus: checks, reads, sets, and relative updates, both by generic type and by currency name.
 * The balance is clamped so it never goes below zero. Relative updates publish a notice with the
 * previous and new amounts, while direct sets do not. The constructor reads the starting amount
 * from CoinsMHModule, registers listeners, creates the free-coin cooldown and, last, publishes
 * itself to providers.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace Jalbelio.Coins
{
    public class CoinManager : MHObject
    {
        private const string coinsQuantityKey = "ppKeyCoinsQuantity";
        /// <summary>
        /// The value 5 holds only until the constructor replaces it with install_quantity from
        /// CoinsMHModule.
        /// </summary>
        private int startingCoinsQuantity = 5;

        private FreeCoinsCooldown daily;

        public CoinManager()
        {
            startingCoinsQuantity = GetMHModule<CoinsMHModule>().install_quantity.AsInt;
            AttachListeners();
            daily = new FreeCoinsCooldown();

            // Published after the cooldown is created, because receivers such as the balance view
            // call GetDailyCooldown right away and would get null if this came before the line
            // above.
            EventBus.Instance.Publish(new ProviderRequestAsync<CoinManager>(this));
        }

        public void AttachListeners()
        {
            EventBus.Instance.AddListener<CurrenciesChannel.CheckAvailableCurrency<Currency.Coins>>(this, AtVerifyCoins);
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>>(this, AtUpdateCoins);
            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrency<Currency.Coins>>(this, AtGetCoins);
            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrencyByName>(this, AtGetCoinsByName);
            EventBus.Instance.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtSetCoinsByName);
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyByName>(this, AtUpdateCoinsByName);
        }

        private void AtVerifyCoins(CurrenciesChannel.CheckAvailableCurrency<Currency.Coins> e)
        {
            if (e.callback != null)
            {
                // The callback receives true when the balance covers the amount. With no callback
                // the result is computed and then discarded.
                e.callback(CheckAvailableCoins(e.amountToCheck));
            }
            else
            {
                CheckAvailableCoins(e.amountToCheck);
            }
        }

        private void AtUpdateCoins(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins> updateEv)
        {
            // The callback gets the balance after clamping, not the old balance plus the quantity.
            AddCoins(updateEv.quantity, updateEv.source);
            int quantityAfterUpdate = GetAvailableCoins();

            if (updateEv.callback != null)
            {
                updateEv.callback(quantityAfterUpdate);
            }
        }

        private void AtGetCoins(CurrenciesChannel.GetAvailableCurrency<Currency.Coins> getEv)
        {
            if (getEv.callback != null)
            {
                getEv.callback(GetAvailableCoins());
            }
        }

        private void AtGetCoinsByName(CurrenciesChannel.GetAvailableCurrencyByName ev)
        {
            // All currencies share the by-name events, so requests for any other currency are
            // ignored.
            if (ev.currency == CurrencyName.Coins)
            {
                if (ev.callback != null)
                {
                    ev.callback(GetAvailableCoins());
                }
            }
        }

        private void AtSetCoinsByName(CurrenciesChannel.SetAvailableCurrencyByName ev)
        {
            if (ev.currency == CurrencyName.Coins)
            {
                int coinsQuantity = ev.quantity;
                // Negative values are stored as 0. This writes the pref directly and publishes no
                // update notice, unlike AddCoins.
                coinsQuantity = Mathf.Max(0, coinsQuantity);
                MHPlayerPrefs.SetPref(PrefType.INT, coinsQuantityKey, coinsQuantity);
            }
        }

        private void AtUpdateCoinsByName(CurrenciesChannel.UpdateCurrencyByName ev)
        {
            if (ev.currency == CurrencyName.Coins)
            {
                if (ev.withAnimation)
                {
                    // The pack event goes out before the quantity update, so listeners already
                    // know the animation's start position when the update arrives.
                    EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Coins>(ev.animationStartPos));
                }

                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>(ev.quantity, ev.updateSource, null));
            }
        }

        private bool CheckAvailableCoins(int amountToCheck)
        {
            // An exact match counts as enough: 10 coins against a cost of 10 returns true.
            if (GetAvailableCoins() - amountToCheck >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected void AddCoins(int quantity, CurrencyUpdateSource source)
        {
            // Example: a balance of 30 with quantity +15 stores 45, and the notice reports 30 as
            // previous and 45 as new.
            int quantityAfterUpdate = GetAvailableCoins();
            quantityAfterUpdate += quantity;
            quantityAfterUpdate = Mathf.Max(0, quantityAfterUpdate);

            MHPlayerPrefs.SetPref(PrefType.INT, coinsQuantityKey, quantityAfterUpdate);

            // If a listener throws, the error is logged and the saved balance stays as written.
            try
            {
                EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Coins>(quantityAfterUpdate - quantity, quantityAfterUpdate, source));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public int GetAvailableCoins()
        {
            // -1 marks a missing key. The first read then stores the starting amount and announces
            // it as a change from 0, with the StartingAmount source.
            int coins = (int)MHPlayerPrefs.GetPref(PrefType.INT, coinsQuantityKey, -1);
            if (coins == -1)
            {
                startingCoinsQuantity = Mathf.Max(0, startingCoinsQuantity);
                MHPlayerPrefs.SetPref(PrefType.INT, coinsQuantityKey, startingCoinsQuantity);
                try
                {
                    EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Coins>(0, startingCoinsQuantity, CurrencyUpdateSource.StartingAmount));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return startingCoinsQuantity;
            }
            else
            {
                return coins;
            }
        }

        public FreeCoinsCooldown GetDailyCooldown()
        {
            return daily;
        }

        private void RemoveListeners()
        {
            // Drops every bus listener this object registered.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
