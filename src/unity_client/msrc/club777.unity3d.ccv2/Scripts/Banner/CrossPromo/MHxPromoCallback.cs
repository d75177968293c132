namespace CrossPromo
{
	/// <summary>
	/// What a shown cross-promo reports: views, clicks and closes of its banners (a zone may be null),
	/// and the life of an ad-network ad shown in its place.
	/// </summary>
	public class MHxPromoCallback
	{
		public delegate void BannerClick(Banner banner, MHBannerVersion version, MHBannerVersionZone zone, ZoneTextPressed textPressed);
		public delegate void BannerEvent(Banner banner, MHBannerVersion version, MHBannerVersionZone zone);
		public delegate void AdEvent(Banner banner);

		public BannerClick onClick;
		public BannerEvent onView;
		public BannerEvent onClose;

		public AdEvent onAdView;
		public AdEvent onAdClose;
		public AdEvent onAdClick;
		public AdEvent onAdFail;

		public MHxPromoCallback()
		{
		}

		/// <summary>
		/// Callbacks that log each of these as an XPromoChannel.LogEvent for the given placement.
		/// </summary>
		public static MHxPromoCallback LoggingTo(MHxPromo.PlacementZone placementZone)
		{
			var callbacks = new MHxPromoCallback();
			callbacks.onClick = (banner, version, zone, text) => Log(EventType.CLICK, placementZone, banner, version, zone);
			callbacks.onView = (banner, version, zone) => Log(EventType.VIEW, placementZone, banner, version, zone);
			callbacks.onClose = (banner, version, zone) => Log(EventType.CLOSE, placementZone, banner, version, zone);
			callbacks.onAdView = banner => Log(EventType.AD_VIEW, placementZone, banner, null, null);
			callbacks.onAdClose = banner => Log(EventType.AD_CLOSE, placementZone, banner, null, null);
			callbacks.onAdClick = banner => Log(EventType.AD_CLICK, placementZone, banner, null, null);
			callbacks.onAdFail = banner => Log(EventType.AD_FAIL, placementZone, banner, null, null);
			return callbacks;
		}

		protected static void Log(EventType eventType, MHxPromo.PlacementZone placementZone, Banner banner, MHBannerVersion version, MHBannerVersionZone zone)
		{
			Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.XPromoChannel.LogEvent() {
				eventType = eventType,
				placementZone = placementZone,
				banner = banner != null ? banner.slug : string.Empty,
				version = version != null ? version.slug : string.Empty,
				zone = zone != null ? zone.name : string.Empty,
				target = banner != null ? banner.bundle_id : string.Empty,
				source = ConfigManager.ConfigMain.Bundle_identifier
			});
		}
	}
}
