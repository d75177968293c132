/*
 * Turns tournament without cooldown skus into products. Once a purchase succeeds or skips the
 * store, it adds the parsed quantity to that currency's balance, with the shop as the source.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace DRADAFEN
{
	/// <summary>
	/// Free tournaments (tournaments without cooldown); the sku starts with the quantity: "{quantity}_twncd_{price}".
	/// </summary>
	public class TournamentWithoutCooldownProduct : IAPProduct
	{
		public const int SKU_INDEX_QUANTITY = 0;

		public TournamentWithoutCooldownProduct (string name = "") : base(name)
		{
			this.currencyName = CurrencyName.TournamentWithoutCooldown;
		}

		public override void Consume (PurchaseResult result)
		{
			// Cancelled, failed or not valid purchases grant nothing.
			if (result != PurchaseResult.success && result != PurchaseResult.skippedFlow) {
				return;
			}

			EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> (
				this.quantity,
				CurrencyUpdateSource.Shop));
		}

		/// <summary>
		/// skuTokens is the sku already split, and only its first token is read, so "3_twncd_1.99"
		/// gives a quantity of 3.
		/// </summary>
		public static bool TryParse (string sku, string[] skuTokens, out TournamentWithoutCooldownProduct product)
		{
			product = null;
			if (skuTokens == null || skuTokens.Length <= SKU_INDEX_QUANTITY) {
				return false;
			}

			int quantity;
			// A zero, negative or non-numeric first token rejects the sku with a warning and
			// leaves product null.
			if (!int.TryParse (skuTokens [SKU_INDEX_QUANTITY], out quantity) || quantity <= 0) {
				Logger.Warn ("Could not parse TournamentWithoutCooldownProduct from " + sku);
				return false;
			}

			product = new TournamentWithoutCooldownProduct (sku);
			product.quantity = quantity;
			return true;
		}
	}
}
