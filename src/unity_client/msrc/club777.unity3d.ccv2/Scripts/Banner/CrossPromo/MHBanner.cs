/*
 * Image-based cross-promo banner with several versions. CanShow checks the date window, the
 * sale-layer prerequisite and whether any version is ready for the orientation, then evaluates the
 * condition tree. GetRandomVersion picks among the ready versions using the same readiness rule,
 * so when CanShow returns true a version can be picked, as long as nothing changes in between.
 * Both filters must be changed together.
 */
namespace CrossPromo
{
	using System;
	using UnityEngine;
	using System.Collections.Generic;

	public class MHBanner : Banner
	{
		private List<MHBannerVersion> bannerVersions = new List<MHBannerVersion>();

		public MHBanner ()
		{
		}

		/// <summary>
		/// A version qualifies if it is downloaded and its orientation is ANY or equals the
		/// request. A version with no zones is added once. A version with zones is added once per
		/// zone whose normal and pressed images are both downloaded, so one with three such zones
		/// is three times as likely as a zone-less one. A version with zones but none complete is
		/// left out. Returns null after logging when nothing qualifies.
		/// </summary>
		public MHBannerVersion GetRandomVersion (MHBannerVersion.Orientation orientation)
		{
			List<MHBannerVersion> versionList = new List<MHBannerVersion> ();
			foreach (MHBannerVersion version in bannerVersions) {
				if (version.downloaded && (version.orientation == MHBannerVersion.Orientation.ANY || version.orientation == orientation)) {
					//if it has no zones, just add it to possible!
					if(version.zones.Count == 0){
						versionList.Add (version);
					}


					foreach (MHBannerVersionZone bannerZone in version.zones) {
						if(bannerZone.downloaded_normal && bannerZone.downloaded_pressed){
							versionList.Add (version);
						}
					}
				}
			}

			if (versionList.Count > 0) {
				// A new Random is built on every call.
				System.Random rnd = new System.Random ();
				MHBannerVersion randomVersion = versionList [rnd.Next (0, versionList.Count)];
				return randomVersion;
			}

			Logger.Info ("MHXP: No valid version found! (getRandomVersion)");
			return null;
		}

		public void AddVersion (MHBannerVersion version)
		{
			this.bannerVersions.Add (version);
		}

		/// <summary>
		/// Returns true only when the entry is in its date window, any MOBILE_SALE entry has the
		/// IAP layer loaded, a version passes the same readiness test as GetRandomVersion, and the
		/// condition tree passes. Exceptions are logged and give false.
		/// </summary>
		public override bool CanShow(MHBannerVersion.Orientation orientation)
		{
			try
			{
				bool hasValidVersion = false;

				if(this.IsExpired()){ return false; }

				//MOBILE_SALE needs the iap layer to be loaded
				if(this.type == MHxPromo.Type.MOBILE_SALE && !BannerManager.iapLayerLoaded) {
					return false;
				}


				foreach (MHBannerVersion version in bannerVersions)
				{
					if(version.downloaded && (version.orientation == MHBannerVersion.Orientation.ANY || version.orientation == orientation)){
						//if it has no zones, just add it to possible!
						if(version.zones.Count == 0){
							hasValidVersion = true;
							break;
						}

						foreach (MHBannerVersionZone bannerZone in version.zones)
						{
							if(bannerZone.downloaded_normal && bannerZone.downloaded_pressed)
							{
								hasValidVersion = true;
								break;
							}
						}
						//for the break outside the foreach
						if(hasValidVersion){
							break;
						}
					}
				}

				if(hasValidVersion){
					return this.condition.IsValid();
				}
			}
			catch(Exception e)
			{
				Logger.Info ("MHXP: " + e.Message);
			}

			return false;
		}
	}
}
