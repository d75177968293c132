using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using Jalbelio.Events;
using Jalbelio.PiggyBank;

namespace DRADAFEN
{
	/// <summary>
	/// Breaking the piggy bank: the whole piggy bank balance is converted into diamonds, and the purchase number is stored
	/// so that the next piggy bank package ("{purchaseNumber}_piggybank_{price}") becomes the valid one.
	/// </summary>
	public class PiggyBankProduct : IAPProduct
	{
		public const int SKU_INDEX_PURCHASE_NUMBER = 0;

		public const char SKU_SEPARATOR = '_';

		/// <summary>
		/// Diamonds given per piggy bank unit when no converter was registered.
		/// </summary>
		public const float DEFAULT_CONVERSION_RATE = 1f;

		private readonly int purchaseNumber;

		private PiggyBankManager piggyBankManager;

		private PiggyBankStorageBase storage;

		private ICurrencyConverter converter;

		public PiggyBankProduct (string name = "") : base(name)
		{
			this.currencyName = CurrencyName.PiggyBank;

			purchaseNumber = 0;
			if (!string.IsNullOrEmpty (name)) {
				string[] tokens = name.Split (SKU_SEPARATOR);
				int parsed;
				if (tokens.Length > SKU_INDEX_PURCHASE_NUMBER && int.TryParse (tokens [SKU_INDEX_PURCHASE_NUMBER], out parsed)) {
					purchaseNumber = parsed;
				}
			}

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PiggyBankManager>> (this, e => {
				piggyBankManager = e.instance;
				this.quantity = piggyBankManager.GetAvailablePiggyBankQuantity ();
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PiggyBankStorageBase>> (this, e => {
				storage = e.instance;
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CurrencyConverter<Currency.PiggyBank, Currency.Diamonds>>> (this, e => {
				converter = e.instance;
			});
		}

		public override void Consume (PurchaseResult result)
		{
			if (result != PurchaseResult.success && result != PurchaseResult.skippedFlow) {
				return;
			}

			if (converter == null) {
				new CurrencyConverter<Currency.PiggyBank, Currency.Diamonds> (DEFAULT_CONVERSION_RATE, 1).ToString ();
			}

			int piggyBankQuantity = 0;
			EventBus.Instance.Publish (new CurrenciesChannel.GetAvailableCurrency<Currency.PiggyBank> (q => { piggyBankQuantity = q; }));
			this.quantity = piggyBankQuantity;

			if (converter != null && piggyBankQuantity > 0) {
				converter.Convert (piggyBankQuantity);
			}

			if (storage != null) {
				storage.PiggyBankPurchaseNumber = purchaseNumber;
			}
		}
	}
}
