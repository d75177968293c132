/*
 * Represents an amount of magic, granted by publishing a currency-update event from the Shop
 * source when a purchase succeeds or its flow is skipped. The paying status is not changed.
 * TryParse reads the amount from the first sku token.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace DRADAFEN
{
	public class MagicProduct : IAPProduct
	{
		public const int SKU_INDEX_QUANTITY = 0;

		public const int SKU_INDEX_MAGIC = 1;

		public MagicProduct (string name = "") : base(name)
		{
			this.currencyName = CurrencyName.Magic; 
		}

		public MagicProduct (int quantity, string name = "") : base (name)
		{
			this.currencyName = CurrencyName.Magic;
			this.quantity = quantity;
		}

		public override void Consume (PurchaseResult result)
		{
			// canceled, failed and notValid grant nothing; skippedFlow and success grant the same
			// amount.
			if (result == PurchaseResult.canceled || result == PurchaseResult.failed || result == PurchaseResult.notValid) {
				return;
			}

			switch (result) {
				case PurchaseResult.skippedFlow:
					AddMagic ();
					break;

				case PurchaseResult.success:
					AddMagic ();
					break;
			}
		}

		protected void AddMagic ()
		{
			EventBus.Instance.Publish (new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> (
				this.quantity,
				CurrencyUpdateSource.Shop));
		}

		public static bool TryParseValues (string[] skuTokens, out int quantity)
		{
			// Example: tokens ["50","magic","1.99"] give 50, while a null or empty array returns
			// false without parsing.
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

						case SKU_INDEX_MAGIC:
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
				Logger.Warn ("Could not parse MagicProduct! " + exception.Message);
				quantity = -1;
				return false;
			}
		}

		public static bool TryParse (string sku, string[] skuTokens, out MagicProduct product)
		{
			if (skuTokens == null || skuTokens.Length == 0) {
				product = null;
				return false;
			}
		
			product = new MagicProduct (sku);

			// The quantity is written straight into the new product's field, and null is returned
			// when parsing fails.
			if (TryParseValues (skuTokens, out product.quantity)) {
				return true;
			} else {
				product = null;
				return false;
			}
		}
	}
}
