/*
 * Offers a free diamond reward gated by a cooldown that a DiamondsManager provides through an
 * event, and exposes it through IFreePackage as a daily free package. When the provider event
 * arrives, the listener stores the cooldown and builds a one-entry product list from its quantity.
 * Consume grants that product and then records the claim on the cooldown.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using AlraVex;
using DRADAFEN;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Diamonds;

namespace DRADAFEN {
	public class DailyFreeDiamondPackage : DiamondPackage, IFreePackage{
		
		protected FreeDiamondsCooldown daily = null;

		protected DiamondProduct product = null;

		public DailyFreeDiamondPackage (string sku, PayingStatus target, OfferType type, System.Collections.Generic.List<ShopType> list) : base(sku, target, type, list, true)
		{
			this.isStorePackage = false;
			// The product is built here on each provider event, so a claim grants the quantity
			// read at that time rather than at consume time.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DiamondsManager>> (this, ev => {
				AtDailyFreeProvider (ev);
				if (daily != null) {
					product = new DiamondProduct (daily.GetQuantity (), "free");
					products = new System.Collections.Generic.List<IAPProduct> { product };
				}
			});
		}

		public override bool IsValid ()
		{
			return this.daily != null && this.daily.CanBeClaimed ();
		}

		public override void Consume (PurchaseResult purchaseResult)
		{
			if (daily == null) {
				Debug.LogError ("DailyFreeDiamondPackage cannot be used because missing FreeDiamondsCooldown");
			} else {
				// Relies on product having been built by the listener when daily was set.
				Logger.Info ("Got free " + product.GetQuantity () + " diamonds");

				base.Consume (purchaseResult);
				daily.AtClaim (this);
			}
		}

		void AtDailyFreeProvider (StickyChannel.ProviderRequestAsync<DiamondsManager> ev)
		{
			daily = ev.instance.GetDailyCooldown ();
		}

		public IFreePackageType GetFreeType ()
		{
			return IFreePackageType.DailyFree;
		}

		/// <summary>
		/// Does nothing, so viewing in the shop has no effect on this package.
		/// </summary>
		public void ProductWasViewedInShop (ShopType type)
		{
		}

		/// <summary>
		/// The explicit IFreePackage members forward to the base class, so interface callers see
		/// the package's own sku and first product.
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
