/*
 * Owns the piggy bank currency and answers currency events for it on the event bus. When its
 * module is disabled, it registers no listeners and does not announce itself. On a winning game,
 * it turns the tournament round into a module reward and publishes a quantity update, which it
 * handles itself by writing to storage. It remembers that reward so the balance view can show the
 * pre-reward amount. When the avatar animation ends, it publishes the visual update and clears the
 * remembered reward. The shop modal hides the remembered reward while it is open and restores it
 * when it closes.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using static Jalbelio.Currencies.Currency;
using Jalbelio.Currencies.Converters;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Navigation.NavigationChannel;
using AlraVex;
using static AlraVex.MHNavigationChannel;
using UnityEngine;

namespace Jalbelio.PiggyBank
{
    public class PiggyBankManager : MHObject
    {
        private PiggyBankMHModule module;
        private PiggyBankStorageBase storage;
        private BaseTournamentManager tournamentManager;
        /// <summary>
        /// Filled from the provider event for the piggy bank to diamonds converter.
        /// </summary>
        public ICurrencyConverter converter;

        /// <summary>
        /// Size of the latest payout that the balance view has not shown yet; it is zero once that
        /// payout has been displayed or discarded.
        /// </summary>
        private int lastPiggyBankRewardQuantity;
        /// <summary>
        /// Holds the pending reward while the shop modal is open.
        /// </summary>
        private int lastPiggyBankRewardQuantityBeforeShopOpened;

        public PiggyBankManager()
        {
            module = MHObject.GetMHModule<PiggyBankMHModule>();
            if (module == null || !module.enabled.AsBool)
            {
                return;
            }

            AttachListeners();

            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, delegate(ProviderRequestAsync<BaseTournamentManager> e)
            {
                tournamentManager = e.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankStorageBase>>(this, delegate(ProviderRequestAsync<PiggyBankStorageBase> e)
            {
                storage = e.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.PiggyBank, Currency.Diamonds>>>(this, delegate(ProviderRequestAsync<CurrencyConverter<Currency.PiggyBank, Currency.Diamonds>> e)
            {
                converter = e.instance;
            });
            // Announces this instance so views and other services can get the manager.
            EventBus.Instance.Publish(new ProviderRequestAsync<PiggyBankManager>(this));
        }

        public void AttachListeners()
        {
            EventBus.Instance.AddListener<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(this, AtTournamentTreePlayerAvatarAnimationFinished);
            EventBus.Instance.AddListener<CheckAvailableCurrency<Currency.PiggyBank>>(this, AtVerifyPiggyBank);
            EventBus.Instance.AddListener<UpdateCurrencyQuantity<Currency.PiggyBank>>(this, AtUpdatePiggyBank);
            EventBus.Instance.AddListener<GetAvailableCurrency<Currency.PiggyBank>>(this, AtGetPiggyBank);
            EventBus.Instance.AddListener<GetAvailableCurrencyByName>(this, AtGetAvailableCurrencyByName);
            EventBus.Instance.AddListener<SetAvailableCurrencyByName>(this, AtSetAvailableCurrencyByName);
            EventBus.Instance.AddListener<UpdateCurrencyByName>(this, AtUpdateCurrencyByName);
            EventBus.Instance.AddListener<QuitScreenChannel.Quit>(this, AtQuit);
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
        }

        private void AtShopModalOpened(ShopChannel.ShopModalOpened ev)
        {
            lastPiggyBankRewardQuantityBeforeShopOpened = lastPiggyBankRewardQuantity;
            // Zeroed so the shop balance shows the full stored amount rather than subtracting a
            // pending reward.
            lastPiggyBankRewardQuantity = 0;
        }

        private void AtShopModalFinished(ShopChannel.ShopModalFinished ev)
        {
            lastPiggyBankRewardQuantity = lastPiggyBankRewardQuantityBeforeShopOpened;
        }

        private void AtQuit(QuitScreenChannel.Quit ev)
        {
            lastPiggyBankRewardQuantity = 0;
        }

        private void AtGameFinished(GameChannel.TheGameHasFinished ev)
        {
            if (ev.gameResult != null && ev.gameResult.IsAnyWin())
            {
                PayOutPiggyBank();
            }
        }

        private void AtTournamentTreePlayerAvatarAnimationFinished(TournamentTreeChannel.LocalPlayerAvatarAnimationFinished ev)
        {
            // Gives the balance view its start position and arms its animation flag before the
            // visual update below arrives.
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.PiggyBank>(ev.positionWhereFinished));
            int availablePiggyBankQuantity = GetAvailablePiggyBankQuantity();
            // For example, with 15 stored and a pending reward of 3, the value is 12; it is
            // clamped at 0.
            int updateValue = Mathf.Max(availablePiggyBankQuantity - lastPiggyBankRewardQuantity, 0);
            EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>(updateValue, availablePiggyBankQuantity, CurrencyUpdateSource.TournamentRoundWin));
            lastPiggyBankRewardQuantity = 0;
        }

        /// <summary>
        /// Pays nothing when no tournament or no current tournament model is available.
        /// </summary>
        private void PayOutPiggyBank()
        {
            if (tournamentManager == null || tournamentManager.GetCurrentTournamentModel() == null)
            {
                return;
            }

            // A win is credited to the round before the current round number. When the final has
            // been played, the current round number is used instead. For example, round number 3
            // mid-tournament pays the round 2 reward.
            int round = tournamentManager.GetCurrentTournamentModel().GetRoundNumber() - 1;
            if (tournamentManager.GetCurrentTournamentModel().IsFinishedWithFinalePlayed())
            {
                round = tournamentManager.GetCurrentTournamentModel().GetRoundNumber();
            }

            int reward = module.GerRewardForRoundVictory(round);
            // Recorded before publishing, so the quantity update handled below already finds the
            // pending reward set.
            lastPiggyBankRewardQuantity = reward;
            EventBus.Instance.Publish(new UpdateCurrencyQuantity<Currency.PiggyBank>(reward, CurrencyUpdateSource.TournamentRoundWin));
        }

        private void AtVerifyPiggyBank(CheckAvailableCurrency<Currency.PiggyBank> e)
        {
            if (e.callback != null)
            {
                e.callback(CheckAvailablePiggyBank(e.amountToCheck));
            }
            else
            {
                CheckAvailablePiggyBank(e.amountToCheck);
            }
        }

        private void AtUpdatePiggyBank(UpdateCurrencyQuantity<Currency.PiggyBank> updateEv)
        {
            int quantity = updateEv.quantity;
            AddPiggyBank(quantity, updateEv.source);
            if (updateEv.callback != null)
            {
                updateEv.callback(GetAvailablePiggyBankQuantity());
            }
        }

        private void AtGetPiggyBank(GetAvailableCurrency<Currency.PiggyBank> getEv)
        {
            getEv.callback(GetAvailablePiggyBankQuantity());
        }

        private void AtSetAvailableCurrencyByName(SetAvailableCurrencyByName setEv)
        {
            CurrencyName currency = setEv.currency;
            if (currency == CurrencyName.PiggyBank)
            {
                int quantity = setEv.quantity;
                quantity = Mathf.Max(0, quantity);
                // Writes storage directly and publishes no update event, so listening views are
                // not notified.
                storage.PiggyBankQuantity = quantity;
            }
        }

        private void AtUpdateCurrencyByName(UpdateCurrencyByName setEv)
        {
            CurrencyName currency = setEv.currency;
            if (currency == CurrencyName.PiggyBank)
            {
                if (setEv.withAnimation)
                {
                    // Published before the quantity update, so the balance view already has its
                    // start position and flag when it handles the increase.
                    EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.PiggyBank>(setEv.animationStartPos));
                }

                EventBus.Instance.Publish(new UpdateCurrencyQuantity<Currency.PiggyBank>(setEv.quantity, setEv.updateSource));
            }
        }

        private void AtGetAvailableCurrencyByName(GetAvailableCurrencyByName getEv)
        {
            CurrencyName currency = getEv.currency;
            if (currency == CurrencyName.PiggyBank && getEv.callback != null)
            {
                getEv.callback(GetAvailablePiggyBankQuantity());
            }
        }

        /// <summary>
        /// Opens the shop screen as a side effect when the balance is short. For example, with 4
        /// available and 5 requested, the shop opens and the method returns false.
        /// </summary>
        private bool CheckAvailablePiggyBank(int amountToCheck)
        {
            int availablePiggyBankQuantity = GetAvailablePiggyBankQuantity();
            if (availablePiggyBankQuantity >= amountToCheck)
            {
                return true;
            }

            EventBus.Instance.Publish(new Open(new MagicShopMetaScreen()));
            return false;
        }

        protected void AddPiggyBank(int quantity, CurrencyUpdateSource source)
        {
            int total = GetAvailablePiggyBankQuantity();
            total += quantity;
            // The balance is floored at zero, so a large negative update leaves 0.
            total = Mathf.Max(0, total);
            storage.PiggyBankQuantity = total;
            this.Log("AddPiggyBank " + quantity + " from " + source);
            try
            {
                // The event reports the amount before and after the change. A listener that throws
                // is logged, and the new value has already been stored by then.
                EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>(total - quantity, total, source));
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public int GetAvailablePiggyBankQuantity()
        {
            int piggyBankQuantity = storage.PiggyBankQuantity;
            return piggyBankQuantity;
        }

        public int GetLastPiggyBankRewardQuantity()
        {
            return lastPiggyBankRewardQuantity;
        }

        public int GetPiggyBankPurchaseNumber()
        {
            int piggyBankPurchaseNumber = storage.PiggyBankPurchaseNumber;
            return piggyBankPurchaseNumber;
        }
    }
}
