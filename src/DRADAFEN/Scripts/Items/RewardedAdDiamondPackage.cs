/*
 * Free diamond offer earned by watching a rewarded ad. It is offered only when the
 * RewardedAdMHModule cooldown can be claimed, RenlaLor reports a valid interstitial for the
 * rewarded-in-shop zone, and the ad provider received over the event bus has an ad ready. WatchAd
 * starts playback; the WatchEnd event then replaces the product with the reported reward amount,
 * consumes it as skippedFlow or failed, and publishes the matching PurchaseEnd.
 */
using UnityEngine;


using Jalbelio.Currencies;

using Jalbelio.AdsFree;
using Jalbelio.Events;
using AlraVex;
using CrossPromo;

namespace DRADAFEN {
	public class RewardedAdDiamondPackage : DiamondPackage, IFreePackage, IRewardedAdPackage{

		protected DiamondProduct product;

		private IRewardedAdProvider adsProvider;

		private RewardedAdMHModule rewardedAdModuleInstance;

		public RewardedAdDiamondPackage (string sku, PayingStatus target, OfferType type, System.Collections.Generic.List<ShopType> list) : base(sku, target, type, list, true)
		{
			this.isStorePackage = false;
			rewardedAdModuleInstance = GetMHModule<RewardedAdMHModule> ();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IRewardedAdProvider>> (this, AtRewardedAdProvider);
			// The handler applies no filter, so every WatchEnd on the bus rebuilds this package's
			// product with ev.quantityReward before AtWatchEnd runs.
			EventBus.Instance.AddListener<RewardedAdChannel.WatchEnd> (this, ev => {
				product = new DiamondProduct (ev.quantityReward, "free");
				products = new System.Collections.Generic.List<IAPProduct> { product };
				AtWatchEnd (ev);
			});
		}
							
		public override bool IsValid ()
		{
			// A null cooldown counts as not over.
			bool isCooldownOver = rewardedAdModuleInstance.cooldown != null && rewardedAdModuleInstance.cooldown.CanBeClaimed ();
			bool xPromoAdsFreeValid = CrossPromo.RenlaLor.GetInstance ().HasAnyValidInterstitials (CrossPromo.MHxPromo.PlacementZone.REWARDED_IN_SHOP);
			bool hasAd = false;
			if (adsProvider != null && adsProvider.HasAd()) {
				hasAd = true;
			}

			// All three conditions must hold; each one that fails is logged separately before the
			// final "not valid" line.
			if (isCooldownOver && xPromoAdsFreeValid && hasAd == true) {
				this.Log<string> ("AdsFree is  valid ");
				return true;
			} else {
				if (isCooldownOver == false) {
					this.Log<string> ("Hide AdsFree package because has cooldown " + rewardedAdModuleInstance.cooldown);
				}
				if (xPromoAdsFreeValid == false) {
					this.Log<string> ("Hide AdsFree package because xpromo invalid ");
				}
				if (hasAd == false) {
					this.Log<string> ("Hide AdsFree package because NO ad ");
				}

				this.Log<string> ("AdsFree is not valid anymore");
				return false;
			}
		}

		public override void Consume (PurchaseResult purchaseResult)
		{	
			base.Consume (purchaseResult);
			// The cooldown is claimed for every result, including the failed path from AtWatchEnd,
			// even though the DiamondProduct grants nothing on failed.
			rewardedAdModuleInstance.cooldown.AtClaim (this);

			this.Log<string> ("Ads free cooldown increased " + rewardedAdModuleInstance.cooldown.ToString ());
		}

		void AtRewardedAdProvider (StickyChannel.ProviderRequestAsync<IRewardedAdProvider> ev)
		{
			this.adsProvider = ev.instance;
		}

		public IFreePackageType GetFreeType ()
		{
			return IFreePackageType.AdsReward;
		}

		public void ProductWasViewedInShop (ShopType type)
		{
			// Announces that the watch button is visible in the given shop and passes this package
			// along.
			EventBus.Instance.Publish (new RewardedAdChannel.WatchButtonVisible (type, this));
		}

		public void WatchAd ()
		{
			this.adsProvider.WatchAd ();
		}

		protected void AtWatchEnd (RewardedAdChannel.WatchEnd ev)
		{

			// A completed watch counts as skippedFlow, which grants diamonds without changing the
			// paying status. Consume always runs before PurchaseEnd is published.
			if (ev.result == true) {
				Consume (PurchaseResult.skippedFlow);
				EventBus.Instance.Publish (new IAPChannel.PurchaseEnd (this, PurchaseResult.skippedFlow, null));
			} else {
				Consume (PurchaseResult.failed);
				EventBus.Instance.Publish (new IAPChannel.PurchaseEnd (this, PurchaseResult.failed, null));
			}
		}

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
