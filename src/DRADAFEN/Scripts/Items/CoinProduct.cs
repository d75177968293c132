/*
 * Represents an amount of coins, granted by publishing a currency-update event with Shop as the
 * source when a purchase resolves. A successful paid purchase also promotes a non-paying user to
 * regular. The static TryParse and TryParseValues pair builds the product from sku tokens and
 * reads the quantity from the first token.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Coins;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace DRADAFEN
{
	public class CoinProduct : IAPProduct
	{
		public const int SKU_INDEX_QUANTITY = 0;

		public const int SKU_INDEX_COINS = 1;

		private UserManager userManager;

		public CoinProduct (string name = "") : base(name)
		{
			this.currencyName = CurrencyName.Coins; 
		}

		public CoinProduct (int quantity, string name = "") : base (name)
		{
			this.currencyName = CurrencyName.Coins;
			this.quantity = quantity;
		}

		public override void Consume (PurchaseResult result)
		{
			// Canceled, failed and notValid results grant nothing, and any result not listed in
			// the switch below also has no effect.
			if (result == PurchaseResult.canceled || result == PurchaseResult.failed || result == PurchaseResult.notValid) {
				return;
			}

			switch (result)
			{
				// skippedFlow grants the coins but leaves the paying status alone; only success
				// changes it.
				case PurchaseResult.skippedFlow:
					AddCoins ();
					break;
			
				case PurchaseResult.success:
					AddCoins ();
					UpdatePlayerStatus ();
					break;
			}
		}

		protected void AddCoins ()
		{
			EventBus.Instance.Publish (new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins> (
				this.quantity,
				CurrencyUpdateSource.Shop ));
		}

		protected void UpdatePlayerStatus ()
		{
			if (userManager == null) {
				// The listener stores whatever UserManager the bus delivers, and the second null
				// check passes only if that delivery happened during AddListener or on an earlier
				// call.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>> (this, (StickyChannel.ProviderRequestAsync<UserManager> ev) => this.userManager = ev.instance);
			}

			if (userManager == null) {
				Debug.LogError ("Coint UpdatePlayerStatus userManager == null");
				return;
			}

			// Only nonPayer is promoted to regular, so noData and the other statuses stay as they
			// are, unlike in CurrencyPackage.UpdatePlayerStatus.
			if (userManager.GetLocalDataPayingStatus () == PayingStatus.nonPayer) {
				userManager.UserPayingStatus = PayingStatus.regular;
			}
		}

		public static bool TryParseValues (string[] skuTokens, out int quantity)
		{
			// Example: tokens ["500","coins","4.99"] give quantity 500, and every token after the
			// first is ignored.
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
							// A non-integer first token makes int.Parse throw, and the catch below
							// turns that into false with a warning.
							quantity = int.Parse (skuToken);
							break;

						case SKU_INDEX_COINS:
							break;

					}
					skuTokenIndex++;
				}
		
				// A parsed value of -1 looks the same as the "not set" marker, so it is rejected.
				if (quantity != -1) {
					return true;
				}

				return false;
			} catch (Exception exception) {
				Logger.Warn ("Could not parse CoinsProduct! " + exception.Message);
				quantity = -1;
				return false;
			}
		}

		public static bool TryParse (string sku, string[] skuTokens, out CoinProduct product)
		{
			if (skuTokens == null || skuTokens.Length == 0) {
				product = null;
				return false;
			}

			product = new CoinProduct (sku);

			// The quantity is written straight into the new product's field. On failure the
			// half-built product is dropped and null is returned.
			if (TryParseValues (skuTokens, out product.quantity)) {
				return true;
			} else {
				product = null;
				return false;
			}
		}
	}
}
