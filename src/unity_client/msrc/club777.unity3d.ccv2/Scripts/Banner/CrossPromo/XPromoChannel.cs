using CrossPromo;
using Newtonsoft.Json;

namespace Jalbelio.Events
{
	public class XPromoChannel : GameEvent
	{
		public string channelName = "XPromoChannel";

		/// <summary>
		/// A cross-promo interstitial closed; version is null for ad-network banners.
		/// </summary>
		public class XPromoClosed : XPromoChannel
		{
			public Banner banner;
			public MHBannerVersion version;

			public XPromoClosed(Banner banner, MHBannerVersion version)
			{
				this.banner = banner;
				this.version = version;
			}
		}

		public class XPromoOpened : XPromoChannel
		{
		}

		/// <summary>
		/// A sale interstitial opened the shop of its package.
		/// </summary>
		public class XPromoSaleOpened : XPromoChannel
		{
			public ShopModel shopModel;

			public XPromoSaleOpened(ShopModel shopModel)
			{
				this.shopModel = shopModel;
			}
		}

		/// <summary>
		/// A cross-promo analytics event (view, click, close of a banner, or an install it brought).
		/// Kept by RenlaLorAnalyticsTracker (serialized with TrackingChannel.Serialize) and sent in batches.
		/// </summary>
		public class LogEvent : XPromoChannel
		{
			public CrossPromo.EventType eventType;
			public string target = string.Empty;
			public string banner = string.Empty;
			public string version = string.Empty;
			public string zone = string.Empty;
			public string source = string.Empty;

			[JsonIgnore]
			public MHxPromo.PlacementZone placementZone;

			/// <summary>
			/// The placement zone by name, as it is stored.
			/// </summary>
			public string placementZoneName
			{
				get { return placementZone != null ? placementZone.Name : string.Empty; }
				set { placementZone = string.IsNullOrEmpty(value) ? null : MHxPromo.PlacementZone.GetEnum(value); }
			}

			/// <summary>
			/// A value as it is sent: never null, without surrounding blanks.
			/// </summary>
			public static string FormatString(string value)
			{
				return value == null ? string.Empty : value.Trim();
			}
		}

		/// <summary>
		/// The user was installed from another source than a cross-promo banner (utm parameters of the referrer).
		/// </summary>
		public class XpromoInstallFromOtherSource : XPromoChannel
		{
			public string tracker;
			public string utm_source;
			public string target;
			public string banner;
			public string version;
			public string zone;

			public XpromoInstallFromOtherSource(string tracker, string utm_source, string target, string banner, string version, string zone)
			{
				this.tracker = tracker;
				this.utm_source = utm_source;
				this.target = target;
				this.banner = banner;
				this.version = version;
				this.zone = zone;
			}
		}

		/// <summary>
		/// A targeting parameter of the cross-promo changed (RenlaLorManager sets it with RenlaLor.SetParam).
		/// </summary>
		public class UpdateParam : XPromoChannel
		{
			public MHxPromo.Param name;
			public object value;

			public UpdateParam(MHxPromo.Param name, object value)
			{
				this.name = name;
				this.value = value;
			}
		}

		/// <summary>
		/// The cross-promo server answered (Api.GetCrossPromos).
		/// </summary>
		public class OnSuccess : XPromoChannel
		{
			public Api.Result response;
		}

		/// <summary>
		/// The cross-promo server could not be reached or refused the request.
		/// </summary>
		public class OnFail : XPromoChannel
		{
			public Api.Result response;
		}
	}
}
