/*
 * Offers a free coin reward gated by a cooldown that a CoinManager supplies through an event. The
 * package is valid only while that cooldown allows a claim. Consuming it grants the cooldown's
 * current quantity and then records the claim.
 */
using Jalbelio.Base;
using Jalbelio.Coins;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using AlraVex;
using Jalbelio.Currencies.Rewards;


namespace DRADAFEN {
	public class DailyFreeCoinPackage : CoinPackage {
		
		/// <summary>
		/// Stays null until the provider event arrives, and IsValid and Consume both depend on it.
		/// </summary>
		protected FreeCoinsCooldown daily = null;

		protected CoinProduct product = null;

		public DailyFreeCoinPackage (string sku, PayingStatus target, OfferType type, System.Collections.Generic.List<ShopType> list) : base(sku, target, type, list, true)
		{
			this.isStorePackage = false;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CoinManager>> (this, AtDailyFreeProvider);
		}

		public override bool IsValid ()
		{
			
			return this.daily != null && this.daily.CanBeClaimed ();
		}

		/// <summary>
		/// Replaces products with a single coin product sized from the cooldown's quantity at call
		/// time, so each claim uses the latest value.
		/// </summary>
		protected void RefreshProduct ()
		{
			int q = daily.GetQuantity ();	
			product = new CoinProduct (q, "free");

			products = new System.Collections.Generic.List<IAPProduct> ();
			products.Add (product);
		}

		public override void Consume (PurchaseResult purchaseResult)
		{
			if (daily == null) {
				Debug.LogError ("DailyFreeMagicPackage cannot be used because missing FreeMagicCooldown");
			} else {
				RefreshProduct ();
				Logger.Info ("Got free " + product.GetQuantity () + " coins");
				base.Consume (purchaseResult);
				// Called after base.Consume, so the cooldown is marked claimed only once the base
				// consume has run.
				daily.AtClaim (this);
			}
		}

		void AtDailyFreeProvider (StickyChannel.ProviderRequestAsync<CoinManager> e)
		{
			this.daily = e.instance.GetDailyCooldown ();
		}
	}
}
