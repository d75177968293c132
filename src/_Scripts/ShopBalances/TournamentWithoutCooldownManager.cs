/*
 * Keeps the count of tournaments playable without cooldown in player prefs and answers currency
 * requests for it on the global event bus. On Start it registers handlers for check, update, get
 * and get-by-name requests, then publishes itself as a sticky provider. Update requests add a
 * signed delta and clamp the total at zero. Reads store the starting quantity when the pref is
 * missing. The pref key is the only shared state, so every handler reads the same stored value.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    public class TournamentWithoutCooldownManager : MHMonoBehaviour
    {

        public const string freeTournamentsQuantityKey = "ppKeyTournamentWithoutCooldownQuantity";
        private const int startingFreeTournamentsQuantity = 0;

        private void Start()
        {
            base.Start();
			// Handlers are registered before the provider is published, so they already exist when
			// listeners react to that publication.
			AttachListeners ();
            eventBus.Publish(new StickyChannel.ProviderRequestAsync<TournamentWithoutCooldownManager>(this));
        }

        private void AttachListeners()
        {
			EventBus.Instance.AddListener<CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown>>(this, AtVerifyFreeTournaments);
			EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtUpdateFreeTournaments);
			EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrency<Currency.TournamentWithoutCooldown>>(this, AtGetFreeTournaments);
			EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrencyByName>(this, AtGetFreeTournamentsByName);
        }

        private void AtVerifyFreeTournaments(CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown> e)
        {
            if (e.callback != null)
            {
                // The callback gets true when more than zero are stored.
                e.callback(CheckAvailableFreeTournaments());
            }
            else
            {
                // Without a callback the result is discarded, but the call still stores the
                // starting quantity if the pref was missing.
                CheckAvailableFreeTournaments();
            }
        }

        private void AtUpdateFreeTournaments(CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> e)
        {
            AddFreeTournaments(e.quantity);

            if (e.callback != null)
            {
                // The callback receives the new total after clamping, not the delta.
                e.callback(GetAvailableFreeTournaments());
            }
        }

        private void AtGetFreeTournaments(CurrenciesChannel.GetAvailableCurrency<Currency.TournamentWithoutCooldown> e)
        {
            if (e.callback != null)
            {
                e.callback(GetAvailableFreeTournaments());
            }
        }

        private void AtGetFreeTournamentsByName (CurrenciesChannel.GetAvailableCurrencyByName ev)
        {
            // This listener receives by-name requests for every currency, so it answers only those
            // for TournamentWithoutCooldown.
            if (ev.callback != null && ev.currency == CurrencyName.TournamentWithoutCooldown) {
                ev.callback (GetAvailableFreeTournaments ());
            }
        }

        /// <summary>
        /// Check if there are any free tournaments available
        /// </summary>
        /// <returns>true if more than 0; false otherwise</returns>
        public bool CheckAvailableFreeTournaments()
        {
            return GetAvailableFreeTournaments() > 0;
        }

        /// <summary>
        /// Adds a number of free tournaments. 
        /// May be negative
        /// </summary>
        /// <param name="quantity">Number of free tournaments to add</param>
        protected void AddFreeTournaments(int quantity)
        {
            int available = GetAvailableFreeTournaments();

            available += quantity;

            // Example: with 3 stored, a delta of −5 gives −2, which is clamped to 0; a delta of
            // +10 gives 13.
            available = Mathf.Max(0, available);

            MHPlayerPrefs.SetPref(PrefType.INT, freeTournamentsQuantityKey, available);
        }

        /// <summary>
        /// Gets the number of available free tournaments
        /// </summary>
        /// <returns>The number of available free tournaments, the starting quantity if none is stored yet</returns>
        public int GetAvailableFreeTournaments()
        {
            // −1 is the default when the key is absent. Every write here stores a value clamped at
            // zero or the starting quantity of 0, so −1 can only mean missing.
            int amount = (int) MHPlayerPrefs.GetPref(PrefType.INT, freeTournamentsQuantityKey, -1);

            if (amount == -1)
            {
                MHPlayerPrefs.SetPref(PrefType.INT, freeTournamentsQuantityKey, startingFreeTournamentsQuantity);
                return startingFreeTournamentsQuantity;
            }
            else
            {
                return amount;
            }
        }
    }
}
