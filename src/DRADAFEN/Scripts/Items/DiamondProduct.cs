/*
 * Represents an amount of diamonds, granted by publishing a currency-update event with Shop as the
 * source. Granting never touches the paying status. TryParse reads the quantity from the first sku
 * token.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace DRADAFEN
{
	public class DiamondProduct : IAPProduct
	{
		public const int SKU_INDEX_QUANTITY = 0;

		public const int SKU_INDEX_DIAMONDS = 1;

		public const int MAKE_DOLPHIN_MINIMUM_DIAMONDS_VALUE = 100;

		private UserManager userManager;

		public DiamondProduct (string name = "") : base(name)
		{
			this.currencyName = CurrencyName.Diamonds; 
		}

		public DiamondProduct (int quantity, string name = "") : base (name)
		{
			this.currencyName = CurrencyName.Diamonds;
			this.quantity = quantity;
		}

		public override void Consume (PurchaseResult result)
		{
			// canceled, failed and notValid grant nothing, while skippedFlow and success both
			// publish the same update.
			if (result == PurchaseResult.canceled || result == PurchaseResult.failed || result == PurchaseResult.notValid) {
				return;
			}

			switch (result) {
				case PurchaseResult.skippedFlow:
					AddDiamonds ();
					break;

				case PurchaseResult.success:
					AddDiamonds ();
					break;
			}
		}

		protected void AddDiamonds ()
		{
			this.Log<string> ("AddDiamonds " + quantity);
			EventBus.Instance.Publish (new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds> (
				this.quantity,
				CurrencyUpdateSource.Shop));
		}
			
		public static bool TryParseValues (string[] skuTokens, out int quantity)
		{
			// Example: tokens ["100","diamonds","9.99"] give 100, while ["abc"] makes int.Parse
			// throw and returns false after logging a warning.
			if (skuTokens == null || skuTokens.Length == 0) {
				quantity = -1;
				return false;
			}

			try {
				quantity = -1;

				int skuTokenIndex = 0;

				foreach (string skuToken in skuTokens) {
					switch (skuTokenIndex) {

					case SKU_INDEX_QUANTITY:
						quantity = int.Parse (skuToken);
						break;

					case SKU_INDEX_DIAMONDS:
						break;

					}
					skuTokenIndex++;
				}

				// A parsed -1 matches the "not set" marker and is rejected.
				if (quantity != -1) {
					return true;
				}

				return false;
			} catch (Exception exception) {
				Logger.Warn ("Could not parse DiamondProduct! " + exception.Message);
				quantity = -1;
				return false;
			}
		}

		public static bool TryParse (string sku, string[] skuTokens, out DiamondProduct product)
		{
			if (skuTokens == null || skuTokens.Length == 0) {
				product = null;
				return false;
			}

			product = new DiamondProduct (sku);

			// Parses directly into the new product's quantity field; on failure, null is returned
			// instead of the partial product.
			if (TryParseValues (skuTokens, out product.quantity)) {
				return true;
			} else {
				product = null;
				return false;
			}
		}
	}
}
