namespace CrossPromo
{
	using System.Collections.Generic;
	using Jalbelio.Events;
	using UnityEngine;

	/// <summary>
	/// Puts banners in a cross-promo slot. An interstitial modal on the slot's object gets the banners, their versions
	/// and callbacks that log views, clicks and closes (XPromoChannel.LogEvent). Each cross-promo banner version gets a
	/// view (XpromoModalsAndBanners/XPromoBannerBackground) attached in the slot with a click handler, and the close button
	/// of that view gets the version's zone that closes the banner ("close_modal"); ad-network banners
	/// have no view of ours.
	/// </summary>
	public static class BannerViewHelper
	{
		public const string featureSlug = "XpromoModalsAndBanners";
		public const string bannerViewSlug = "XPromoBannerBackground";

		private class BannerAttacher : IBannerAttacher
		{
		}

		/// <summary>
		/// Takes a banner view out: back to its pool when it is a pooled object, else destroyed.
		/// </summary>
		public static void ReleaseView(GameObject view)
		{
			if (view == null)
			{
				return;
			}
			var release = view.GetComponent<IPoolRelease>();
			if (release != null)
			{
				release.ReleaseObject();
				return;
			}
			Object.Destroy(view);
		}

		public static IBannerAttacher Show(GameObject parentBannerGO, MHxPromo.Type type, List<Banner> banners, string label, MHxPromo.PlacementZone placementZone)
		{
			var attacher = new BannerAttacher();
			if (banners == null || banners.Count == 0)
			{
				return attacher;
			}
			var callbacks = MHxPromoCallback.LoggingTo(placementZone);
			var orientation = BannerManager.GetOrientation();

			var versions = new List<MHBannerVersion>();
			var versionOf = new Dictionary<Banner, MHBannerVersion>();
			foreach (var banner in banners)
			{
				var mhBanner = banner as MHBanner;
				if (mhBanner != null)
				{
					var version = mhBanner.GetRandomVersion(orientation);
					if (version != null)
					{
						versions.Add(version);
						versionOf[banner] = version;
					}
				}
			}

			XPromoInterstitialModal modal = parentBannerGO.GetComponentInChildren<XPromoInterstitialModal>(true);
			if (modal == null)
			{
				modal = parentBannerGO.GetComponentInParent<XPromoInterstitialModal>();
			}
			if (modal != null)
			{
				modal.banners = new List<Banner>(banners);
				modal.versions = versions;
				modal.callbacks = callbacks;
			}

			foreach (var banner in banners)
			{
				var mhBanner = banner as MHBanner;
				if (mhBanner == null && !(banner is MHDirectButton))
				{
					continue;
				}
				MHBannerVersion version = null;
				versionOf.TryGetValue(banner, out version);
				if (mhBanner != null && version == null)
				{
					continue;
				}
				var shownBanner = banner;
				var shownVersion = version;
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab(featureSlug, bannerViewSlug, label,
					new SlotChannel.CustomModalSetup(go => {
						var handler = go.GetComponent<XPromoClickHandler>();
						if (handler == null)
						{
							handler = go.AddComponent<XPromoClickHandler>();
						}
						handler.banner = shownBanner;
						handler.version = shownVersion;
						handler.placementZone = placementZone;
						handler.callbacks = callbacks;
						// the version's zone that closes the banner, on the view's close button (none: no close button)
						var closeZone = shownVersion != null ? shownVersion.zones.Find(z => z.closeModal) : null;
						foreach (var close in go.GetComponentsInChildren<XPromoCloseButtonClickHandler>(true))
						{
							close.banner = shownBanner;
							close.version = shownVersion;
							close.zone = closeZone;
							close.placementZone = placementZone;
							close.callbacks = callbacks;
							close.gameObject.SetActive(closeZone != null);
						}
					}), parentBannerGO));

				if (modal == null && callbacks.onView != null)
				{
					callbacks.onView(shownBanner, shownVersion, null);
				}
			}

			return attacher;
		}
	}
}
