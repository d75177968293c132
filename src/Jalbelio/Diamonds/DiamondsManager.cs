/*
 * Keeps the diamond balance as an int player pref under diamondsQuantityKey and serves it over the
 * global event bus, but only when DiamondsMHModule exists and is enabled; otherwise the
 * constructor returns before any listener is added. Check, read, set and change requests arrive as
 * typed or by-name events and answer through callbacks, with most of them funnelling into
 * GetAvailableDiamonds and AddDiamonds. The constructor first folds any leftover
 * tournament-without-cooldown count into diamonds, then registers listeners, announces itself as a
 * provider and waits for a diamonds-to-magic converter.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Currencies.Converters;
using Jalbelio.Currencies.Rewards;
using static Jalbelio.Navigation.NavigationChannel;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static AlraVex.MHNavigationChannel;
using UnityEngine;

namespace Jalbelio.Diamonds {
    public class DiamondsManager : MHObject {
        public const string diamondsQuantityKey = "ppKeyDiamondsQuantity";
        /// <summary>
        /// Created lazily by GetDailyCooldown and null until then.
        /// </summary>
        private FreeDiamondsCooldown cooldown;
        private DiamondsMHModule module;
        /// <summary>
        /// Filled only by the provider listener below, so it remains null until a matching
        /// converter announcement arrives.
        /// </summary>
        public ICurrencyConverter converter;

        public DiamondsManager() {
            module = GetMHModule<DiamondsMHModule>();
            if (module == null || !module.enabled.AsBool) {
                //Module is not available --> do nothing
                return;
            }

            // Converting before listeners are attached still persists the result, and zeroing the
            // stored count afterwards keeps later constructions from adding it again.
            ConvertTWNCD();
            AttachListeners();
            EventBus.Instance.Publish<ProviderRequestAsync<DiamondsManager>>(new ProviderRequestAsync<DiamondsManager>(this));
            // Registered after this manager's own announcement, so only converters published from
            // now on are captured.
            EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currencies.Currency.Diamonds, Currencies.Currency.Magic>>>(this, delegate (ProviderRequestAsync<CurrencyConverter<Currencies.Currency.Diamonds, Currencies.Currency.Magic>> e) {
                converter = e.instance;
            });
        }

        public void AttachListeners() {
            EventBus.Instance.AddListener<CheckAvailableCurrency<Currencies.Currency.Diamonds>>(this, new EventBus.EventDelegate<CheckAvailableCurrency<Currencies.Currency.Diamonds>>(AtVerifyDiamonds));
            EventBus.Instance.AddListener<UpdateCurrencyQuantity<Currencies.Currency.Diamonds>>(this, new EventBus.EventDelegate<UpdateCurrencyQuantity<Currencies.Currency.Diamonds>>(AtUpdateDiamonds));
            EventBus.Instance.AddListener<GetAvailableCurrency<Currencies.Currency.Diamonds>>(this, new EventBus.EventDelegate<GetAvailableCurrency<Currencies.Currency.Diamonds>>(AtGetDiamonds));

            EventBus.Instance.AddListener<GetAvailableCurrencyByName>(this, new EventBus.EventDelegate<GetAvailableCurrencyByName>(AtGetAvailableCurrencyByName));
            EventBus.Instance.AddListener<SetAvailableCurrencyByName>(this, new EventBus.EventDelegate<SetAvailableCurrencyByName>(AtSetAvailableCurrencyByName));
            EventBus.Instance.AddListener<UpdateCurrencyByName>(this, new EventBus.EventDelegate<UpdateCurrencyByName>(AtUpdateCurrencyByName));
        }

        private void AtVerifyDiamonds(CheckAvailableCurrency<Currencies.Currency.Diamonds> e) {
            // Without a callback the check still runs, so a shortfall still opens the shop screen.
            if (e.callback != null)
                e.callback(CheckAvailableDiamonds(e.amountToCheck));
            else
                CheckAvailableDiamonds(e.amountToCheck);
        }

        private void AtUpdateDiamonds(UpdateCurrencyQuantity<Currencies.Currency.Diamonds> updateEv) {
            int quantity = updateEv.quantity;
            AddDiamonds(quantity, updateEv.source);

            if (updateEv.callback != null) {
                updateEv.callback(GetAvailableDiamonds());
            }
        }

        private void AtGetDiamonds(GetAvailableCurrency<Currencies.Currency.Diamonds> getEv) {
            getEv.callback(GetAvailableDiamonds());
        }

        private void AtSetAvailableCurrencyByName(SetAvailableCurrencyByName getEv) {
            if (getEv.currency == CurrencyName.Diamonds) {
                int availableDiamonds = getEv.quantity;
                // Negative quantities are stored as 0, and unlike AddDiamonds no update event is
                // published here.
                availableDiamonds = Mathf.Max(0, availableDiamonds);
                MHPlayerPrefs.SetPref(PrefType.INT, diamondsQuantityKey, availableDiamonds);
            }
        }

        private void AtUpdateCurrencyByName(UpdateCurrencyByName getEv) {
            if (getEv.currency == CurrencyName.Diamonds) {
                if (getEv.withAnimation) {
                    EventBus.Instance.Publish<ShopChannel.CurrencyPackReceived<Currencies.Currency.Diamonds>>(new ShopChannel.CurrencyPackReceived<Currencies.Currency.Diamonds>(getEv.animationStartPos));
                }
                // Re-publishes as the typed update, which this manager handles itself through
                // AtUpdateDiamonds and AddDiamonds, with no callback.
                EventBus.Instance.Publish<UpdateCurrencyQuantity<Currencies.Currency.Diamonds>>(new UpdateCurrencyQuantity<Currencies.Currency.Diamonds>(getEv.quantity, getEv.updateSource, null));
            }
        }

        private void AtGetAvailableCurrencyByName(GetAvailableCurrencyByName getEv) {
            if (getEv.currency == CurrencyName.Diamonds) {
                if (getEv.callback != null)
                    getEv.callback(GetAvailableDiamonds());
            }
        }
        #region Diamond Main

        private bool CheckAvailableDiamonds(int amountToCheck) {
            int availableDiamonds = GetAvailableDiamonds();
            // With a balance of 50, checking 50 returns true, while checking 51 opens
            // MagicShopMetaScreen and returns false.
            if (availableDiamonds >= amountToCheck) {
                return true;
            }
            EventBus.Instance.Publish<Open>(new Open(new MagicShopMetaScreen()));
            return false;
        }

        protected void AddDiamonds(int quantity, CurrencyUpdateSource source) {
            int oldValue = GetAvailableDiamonds();
            int newValue = oldValue + quantity;
            // A balance of 10 with quantity -25 gives -15, which is clamped and saved as 0.
            newValue = Mathf.Max(0, newValue);
            MHPlayerPrefs.SetPref(PrefType.INT, diamondsQuantityKey, newValue);

            Log("AddDiamonds " + quantity + " from " + source);

            try {
                // The old value sent is newValue - quantity, so in the clamped example listeners
                // see -15 to 0 rather than 10 to 0. Listener exceptions are logged only, so the
                // saved balance stands.
                EventBus.Instance.Publish<CurrencyQuantityHasBeenUpdated<Currencies.Currency.Diamonds>>(new CurrencyQuantityHasBeenUpdated<Currencies.Currency.Diamonds>(newValue - quantity, newValue, source));
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public int GetAvailableDiamonds() {
            try {
                int availableDiamonds = (int)MHPlayerPrefs.GetPref(PrefType.INT, diamondsQuantityKey, -1);
                // A value of -1 means the key is absent. The install quantity is then saved and
                // announced as a change from 0, while any read failure makes the method return 0.
                if (availableDiamonds == -1) {
                    //First install/boot --> Put player at the install quantity for the start
                    MHPlayerPrefs.SetPref(PrefType.INT, diamondsQuantityKey, module.install_quantity.AsInt);
                    Log("AddDiamonds " + module.install_quantity.AsString + " from " + CurrencyUpdateSource.StartingAmount);
                    EventBus.Instance.Publish<CurrencyQuantityHasBeenUpdated<Currencies.Currency.Diamonds>>(new CurrencyQuantityHasBeenUpdated<Currencies.Currency.Diamonds>(0, module.install_quantity.AsInt, CurrencyUpdateSource.StartingAmount));
                    return module.install_quantity.AsInt;
                } else {
                    return availableDiamonds;
                }
            } catch (Exception e) {
                Debug.LogException(e);
                return 0;
            }
        }

        private void ConvertTWNCD() {
            try {
                if (module == null || !module.enabled.AsBool || !module.convertTWNCD.AsBool) {
                    return;
                }
                int availableTWNCD = (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyTournamentWithoutCooldownQuantity", 0);
                if (availableTWNCD > 0) {
                    // With 3 leftover entries and a rate of 10, this adds 30 diamonds.
                    AddDiamonds(availableTWNCD * module.TWNCDToDiamondsConversionRate.AsInt, CurrencyUpdateSource.InstallConversion);
                    MHPlayerPrefs.SetPref(PrefType.INT, "ppKeyTournamentWithoutCooldownQuantity", 0);
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
        #endregion

        #region Free Diamonds

        public FreeDiamondsCooldown GetDailyCooldown() {
            try {
                if (cooldown == null) {
                    // While free daily is inactive the cooldown stays null, and every later call
                    // checks again until one is created.
                    if (module.IsFreeDailyActive()) {
                        cooldown = new FreeDiamondsCooldown();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return cooldown;
        }
        #endregion
    }
}
