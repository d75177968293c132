/*
 * Polls a native Android receiver for an install referral string, retrying every 30 seconds until
 * one is handled. A stored preference flag records that it was handled. The string is
 * URL-unescaped and split on '&' into name=value pairs. It is then published either as a
 * cross-promo install LogEvent or as an install from another source built from utm fields.
 */
using UnityEngine;
using System;
using System.IO;

using CrossPromo;

using DG.Tweening;

using Jalbelio.Events;
using static Jalbelio.Events.XPromoChannel;

using Jalbelio.Base;

public class ReferralTracker:MHObject {

	private const string key = "installReferralKey";
	bool foundIt;

	public ReferralTracker() {
		// If the flag is already true, CheckReferral runs once and does not schedule itself again.
		foundIt = (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, key, false);
		CheckReferral ();
	}
	

	void Test() {
		
		if( PlayerPrefs.HasKey(key) ) {
			Logger.Info ("ReferralTracker found key "+PlayerPrefs.GetString(key));
		} else {		
			Logger.Info ("ReferralTracker Did Not Find key installReferralKey");
		}
		
		String referralFilePath = StoragePath.persistentDataPath+"/referralInfo.txt";
		String referralText = File.ReadAllText(referralFilePath);
		
		AndroidJavaObject ajActivity = new AndroidJavaObject ("com.jalbelio.installtracker.InstallReceiver");
		String referral = ajActivity.CallStatic<string> ("getRef");
		
		Logger.Info ("ReferralTracker referral "+referral);

	}

	/// <summary>
	/// The referral is cleared right after it is read, so the same value is not sent twice.
	/// Exceptions from the native call are logged and do not stop the retry loop.
	/// </summary>
	void CheckReferral() {
		try { 
			AndroidJavaObject ajActivity = new AndroidJavaObject ("com.jalbelio.installtracker.InstallReceiver");
			String referral = ajActivity.CallStatic<string> ("getRef");
			if(referral != null && referral.Length > 0) {
				ajActivity.CallStatic("clearRef");
				SendReferralEvent(Uri.UnescapeDataString(referral) );
			} 
		} catch (Exception ex) {
			Logger.Error ("ReferralTracker ex "+ex);
		}
		// SendReferralEvent sets foundIt before this check, so a handled referral ends the
		// polling.
		if (!foundIt) {
			Sequence s = DOTween.Sequence();
			s.AppendInterval((float)30);
			s.AppendCallback(CheckReferral);
			s.Play();
		}
	}

	/// <summary>
	/// The flag is stored first, so the referral counts as handled even if a later step throws.
	/// </summary>
	void SendReferralEvent(String referral) {
		MHPlayerPrefs.SetPref(PrefType.BOOL, key, true);
		foundIt = true;
		Logger.Info ("ReferralTracker got result: "+referral);
		String[] referralParams = referral.Split ('&');
		String banner = string.Empty;
		String version = string.Empty;
		String placementZone = string.Empty;
		String zone = string.Empty;
		String source = string.Empty;
		String target = string.Empty;
		banner = GetParamFromArray ("b", referralParams);
		version= GetParamFromArray ("v", referralParams);
		placementZone = GetParamFromArray ("p", referralParams);
		zone = GetParamFromArray ("z", referralParams);
		source = GetParamFromArray ("s_app", referralParams);
		target = GetParamFromArray ("t_app", referralParams);
		// A non-empty p value chooses the cross-promo path; without one, the utm fields are used.
		if (!string.IsNullOrEmpty (placementZone)) {
			Logger.Info ("ReferralTracker found params: " + banner + " " + version + " " + placementZone + " " + zone + " " + source + " " + target);
			EventBus.Instance.Publish (
				new LogEvent () {
				eventType = CrossPromo.EventType.INSTALL,
				target = target,
				banner = banner,
				placementZone = CrossPromo.MHxPromo.PlacementZone.GetEnum (placementZone),
				version = version,
				zone = zone,
				source = source
			}
			);
		} else {
			String utm_campaign = GetParamFromArray("utm_campaign", referralParams);
			String utm_medium = GetParamFromArray("utm_medium", referralParams);
			String utm_source = GetParamFromArray("utm_source", referralParams);
			Logger.Info ("ReferralTracker found params: " + utm_campaign + " " + utm_medium + " " + utm_source);
			// Precedence is utm_campaign, then utm_medium, then utm_source. For example,
			// "utm_source=a&utm_medium=b" gives "b". The target, banner, version and zone values
			// passed below are those parsed above, and they are empty when absent.
			String finalTracker = utm_source;
			if( !string.IsNullOrEmpty(utm_campaign) ) {
				finalTracker = utm_campaign;
			} else if( !string.IsNullOrEmpty(utm_medium) ) {
				finalTracker = utm_medium;
			}
			EventBus.Instance.Publish (new XpromoInstallFromOtherSource(finalTracker, utm_source, target, banner, version, zone) );
		}
	}

	/// <summary>
	/// Returns the text after the first '=' of the first element that starts with paramName, or an
	/// empty string if there is none. The start check keeps "p" from matching "s_app=x", where "p="
	/// sits at index 3.
	/// </summary>
	String GetParamFromArray( String paramName, String[] array ) {
		foreach (String param in array) {
			if (param.Contains (paramName + "=") && param.IndexOf (paramName + "=") == 0) {
				return param.Substring (param.IndexOf ("=") + 1);
			}
		}
		return string.Empty;
	}

}
