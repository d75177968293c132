/*
 * Replaces the one-Magic cooldown skip with a diamond-priced one, taking the price from the
 * diamonds module. A click first announces which start origin applies. It then asks the currency
 * system whether that many diamonds are available, and only on a yes resets the cooldown, deducts
 * them and announces the cooldown finished.
 */
using UnityEngine;
using Jalbelio.Diamonds;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Currencies;

namespace Jalbelio.Diamonds
{
	public class TournamentCooldownStartButtonDiamonds : TournamentCooldownStartButton
	{
		public bool tournamentCooldownAfterLoss = false;
		private DiamondsMHModule diamondsModule;

		protected override void CostInfo()
		{
			// The base Start calls CostInfo, so the module is stored here before any click reaches
			// StartTournamentWithPrimaryCurrency, which reads it again.
			diamondsModule = GetMHModule<DiamondsMHModule> ();

			costText.text = Language.Get("COSTS_TEXT", new System.Collections.Generic.Dictionary<string, string>{
				{ "quantity", diamondsModule.cooldownQuantity.AsString }
			});
		}

		protected override void StartTournamentWithPrimaryCurrency()
		{
			// The public flag only chooses the reported origin; the price and the flow are the
			// same either way.
			if (tournamentCooldownAfterLoss)
			{
                EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldownAfterLoss));
            }
			else
			{
                EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldown));
            }

			EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Diamonds>(diamondsModule.cooldownQuantity.AsInt, delegate(bool gotEnoughDiamonds) {
				if(gotEnoughDiamonds)
				{
					tm.ResetCooldown();
					// The negated quantity deducts, for example 5 configured diamonds becomes an
					// update of -5.
					EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(-diamondsModule.cooldownQuantity.AsInt, CurrencyUpdateSource.ClearCooldown, null));
					EventBus.Instance.Publish (new TournamentChannel.CooldownFinished ());
				}
			}));
		}
	}

}
