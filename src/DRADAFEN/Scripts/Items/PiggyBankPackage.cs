/*
 * Builds a piggy bank offer from its sku. The first sku token holds a purchase number and the
 * third holds the price, and the package always carries exactly one PiggyBankProduct named after
 * the sku. It is offered only while PiggyBankMHModule is enabled and the stored count of piggy
 * bank purchases fits the package's place in the sequence; that storage arrives through the event
 * bus.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


using Jalbelio.Currencies;

using Jalbelio.Base;
using Jalbelio.Events;


namespace DRADAFEN
{
	public class PiggyBankPackage : CurrencyPackage
	{
		
		public const int SKU_INDEX_PURCHASE_NUMBER = 0;

		public const int SKU_INDEX_PRICE = 2;

		public const char SKU_SEPARATOR = '_';

		private PiggyBankMHModule module;

		private PiggyBankStorageBase storage;

		protected PiggyBankProduct piggyBankProduct;

		public PiggyBankPackage (string sku,
							PayingStatus target,
							OfferType type,
							List<ShopType> list,
							bool isFree = false,
							IEnumerable<TagType> tags = null ) : base(sku, target, type, list, isFree, tags) {

			this.currencyType = CurrencyName.PiggyBank;

			// ParseSku has already called this from the base constructor, and the null guards keep
			// the module lookup from running twice.
			InitDependencies ();
		}

		private void InitDependencies ()
		{
			if (this.module == null) {
				this.module = GetMHModule<PiggyBankMHModule> ();
			}

			if (this.storage == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PiggyBankStorageBase>> (this, e => {
					storage = e.instance;
				});
			}
		}

		public override bool IsValid ()
		{
			bool moduleValid = this.module != null && this.module.enabled.AsBool;

			bool validPurchaseNumber = false;

			if (moduleValid) {
				// Mapping: purchaseNumber 1 needs a stored count of 0, 2 needs exactly 1, and 3
				// needs 2 or more; any other purchaseNumber is never valid. Example: a sku
				// starting with "3_" stays valid for every purchase after the second.
				int nextPurchase = this.purchaseNumber - 1;
				int currPurchaseNumber = storage.PiggyBankPurchaseNumber;

				if (nextPurchase == 0) {
					if (nextPurchase == currPurchaseNumber) {
						validPurchaseNumber = true;
					}
				}

				if (nextPurchase == 1) {
					if (nextPurchase == currPurchaseNumber) {
						validPurchaseNumber = true;
					}
				}

				if (nextPurchase == 2) {
					if (currPurchaseNumber >= 2) {
						validPurchaseNumber = true;
					}
				}
			}

			string sku = "sku: " + this.sku + " isValid: " + validPurchaseNumber;

			this.Log<string>(sku);

			return validPurchaseNumber;

		}

		public override void ParseSku ()
		{
			if (string.IsNullOrEmpty (sku))
				return;

			// Needed here because ParseSku runs from the base constructor, before this class's
			// constructor body.
			InitDependencies ();

			string[] tokens = sku.Split (SKU_SEPARATOR);

			int index = 0;

			foreach (string token in tokens)
			{
				switch (index)
				{
					case SKU_INDEX_PRICE:
						this.priceSku = float.Parse (token, System.Globalization.CultureInfo.InvariantCulture);
						break;

					case SKU_INDEX_PURCHASE_NUMBER:
						// Writes the base's public purchaseNumber, which IsValid later reads.
						this.purchaseNumber = int.Parse (token);
						break;
				};
				index++;
			}

			// The product is added regardless of the tokens, so the base's empty-products check
			// never fires for a non-empty sku.
			this.piggyBankProduct = new PiggyBankProduct (this.sku);
			products = new System.Collections.Generic.List<IAPProduct> ();
			products.Add (this.piggyBankProduct);
		}
	}
}
