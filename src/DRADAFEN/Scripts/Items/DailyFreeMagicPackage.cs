/*
 * Offers a free magic reward gated by a cooldown that a MagicManager provides through an event,
 * and exposes it through IFreePackage as a daily free package. The event handler stores the
 * cooldown and replaces the product list with one magic product of the cooldown's quantity.
 * IsValid needs that cooldown to be present and claimable. Consume grants the product before
 * recording the claim.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using AlraVex;
using DRADAFEN;
using Jalbelio.Currencies.Rewards;

namespace DRADAFEN {
	public class DailyFreeMagicPackage : MagicPackage, IFreePackage {
		
		protected FreeMagicCooldown daily = null;

		protected MagicProduct product = null;

		public DailyFreeMagicPackage (string sku, PayingStatus target, OfferType type, System.Collections.Generic.List<ShopType> list) : base(sku, target, type, list, true)
		{
			this.isStorePackage = false;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>> (this, AtDailyFreeProvider);
		}

		public override bool IsValid ()
		{
			return this.daily != null && this.daily.CanBeClaimed ();
		}

		public override void Consume (PurchaseResult purchaseResult)
		{
			if (daily == null) {
				Debug.LogError ("DailyFreeMagicPackage cannot be used because missing FreeMagicCooldown");
			} else {
				Logger.Info ("Got free " + product.GetQuantity () + " magic");

				// The base consume runs first, so the claim is recorded on the cooldown only after
				// it returns.
				base.Consume (purchaseResult);
				daily.AtClaim (this);
			}
		}

		void AtDailyFreeProvider (StickyChannel.ProviderRequestAsync<MagicManager> ev)
		{
			// Each provider event replaces the cooldown and rebuilds the product list, so the
			// quantity granted is the one read here.
			daily = ev.instance.GetDailyCooldown ();

			int q = daily.GetQuantity ();	
			product = new MagicProduct (q, "free");

			products = new System.Collections.Generic.List<IAPProduct> ();
			products.Add (product);
		}

		public IFreePackageType GetFreeType ()
		{
			return IFreePackageType.DailyFree;
		}

		public void ProductWasViewedInShop (ShopType type)
		{
		}

		/// <summary>
		/// Forwards to the base class, so IFreePackage callers get the same sku and first product
		/// as the package itself.
		/// </summary>
		string IFreePackage.GetSku ()
		{
			return base.GetSku ();
		}

		IAPProduct IFreePackage.GetFirstProduct ()
		{
			return base.GetFirstProduct ();
		}
	}
}
