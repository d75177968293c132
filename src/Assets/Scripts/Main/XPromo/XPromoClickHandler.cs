/*
 * Handles taps on a cross-promo banner. Any registered click callback runs first, and a zone
 * flagged to close an interstitial closes it and stops there. Otherwise the tap either launches an
 * installed app through the Android package manager or opens a store or plain URL, using the
 * zone's link data over the banner's.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class XPromoClickHandler : MonoBehaviour,IPointerClickHandler {
	
	public CrossPromo.MHxPromo.PlacementZone placementZone;
	public Banner banner;
	public CrossPromo.MHBannerVersion version;
	public CrossPromo.MHBannerVersionZone zone;
	public CrossPromo.ZoneTextPressed zoneTextPressed;
	public CrossPromo.MHxPromoCallback callbacks;

	public bool hasAppInstalled = false;

	public void OnPointerClick (PointerEventData data) 
	{
		XpromoClicked ();
	}

	protected virtual void XpromoClicked() 
	{
		if (callbacks != null && callbacks.onClick != null) {
			callbacks.onClick.Invoke (banner, version, zone, zoneTextPressed);

			CrossPromo.XPromoInterstitialModal xim = GetComponentInParent<CrossPromo.XPromoInterstitialModal> ();
			// Closing happens only when a callback exists; without one, a closeModal zone falls
			// through to the link opening below.
			if (zone != null && zone.closeModal && xim != null) {
				xim.AtModalClickClose(new Jalbelio.Events.ModalChannel.AtModalTouchClose(false));
				return;
			}
		}

		if(hasAppInstalled)
		{
			this.OpenApplicationOnDevice();
		}
		else if (zone == null) {
			// A store link wins over a plain url, and when both the bundle id and the url are
			// empty nothing opens.
			if (banner.bundle_id != null && banner.bundle_id != String.Empty) {
				Application.OpenURL (ConfigManager.ConfigStore.Store_url_base + banner.bundle_id + "&referrer=" + getReferral (banner.bundle_id));	
			}
			else if (banner.url != null && banner.url != String.Empty) {
				Application.OpenURL (banner.url);
			}
		}
		else {
			if (zone.bundle_id != null && zone.bundle_id != String.Empty) {
				Application.OpenURL (ConfigManager.ConfigStore.Store_url_base + zone.bundle_id + "&referrer=" + getReferral (zone.bundle_id));
			}
			else if (zone.url != null && zone.url != String.Empty) {
				Application.OpenURL (zone.url);
			}
		}
	}

	private void OpenApplicationOnDevice()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

		AndroidJavaObject launchIntent = null;

		// If the app is missing, the launch intent can be null; any failure in this block is
		// logged instead of thrown.
		try {
			if (zone == null) {
				launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", banner.bundle_id);
			}
			else {
				launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", zone.bundle_id);
			}
			currentActivity.Call("startActivity", launchIntent);
		} catch (Exception) {
			Logger.Info("exception - app not found");
		}
	}

	/// <summary>
	/// Builds the referrer query, then escapes the whole string. With banner slug sale and no
	/// version, placement or zone, it joins to
	/// b=sale&amp;v=&amp;p=unknown&amp;z=&amp;s_app=…&amp;t_app=…, and escaping turns each &amp;
	/// and = into %26 and %3D so it fits in one referrer parameter.
	/// </summary>
	private string getReferral(string target_app) 
	{
		List<string> args = new List<string> ();

		// banner id
		args.Add ("b=" + banner.slug);

		// version id
		if(version != null)
			args.Add ("v=" + version.slug);
		else
			args.Add ("v=");

		// placement zone
		if(placementZone != null)
			args.Add ("p=" + placementZone.Name);
		else
			args.Add ("p=unknown");

		// zone id
		if(zone != null)
			args.Add ("z=" + zone.name);
		else
			args.Add ("z=");

		// source and target apps
		args.Add ("s_app=" + ConfigManager.ConfigMain.Bundle_identifier);
		args.Add ("t_app=" + target_app);

		return  Uri.EscapeDataString(String.Join ("&", args.ToArray ()));
	}
}
