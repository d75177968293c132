/*
 * Decides whether to show the screen that announces a newer app version, and counts how often it
 * has been shown. The constructor parses the installed version and the version saved from the last
 * remote check, and applies a local comparison. It then asks a CDN helper for the latest published
 * version; that callback can overwrite the decision, and it saves the version for the next launch.
 * Both checks write shouldShowNaggingScreen, so the remote result replaces the local one whenever
 * its callback runs. The constructor finally publishes itself as a ProviderRequestAsync so that
 * listeners can obtain the instance, while the view count and the allowed session count live in
 * player prefs.
 */
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Events;
using Jalbelio;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace AlraVex {
	public class NaggingManager : MHObject {

		NaggingJsonHelper helper;

		public bool shouldShowNaggingScreen { get; private set; }
		/// <summary>
		/// True while the stored view count is at or below the allowed session count: with the
		/// default of 10, a count from 0 to 10 returns true and 11 returns false.
		/// </summary>
		public bool shouldShowNaggingScreenCloseButtton {
			get {
				int currentNaggingCount = (int)MHPlayerPrefs.GetPref(PrefType.INT, naggingKey, 0);

				if (currentNaggingCount <= (int)MHPlayerPrefs.GetPref(PrefType.INT, naggingSessionsKey, defaultNaggingSessionsCount)) {
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Player-pref keys for the latest version reported by the CDN, the number of views so far,
		/// and the number of views allowed before the close button disappears.
		/// </summary>
		string lastSavedAppVersion = "lastSavedAppVersion";
		string naggingKey = "naggingScreenCount";
		string naggingSessionsKey = "naggingSessionsAvailable";
		/// <summary>
		/// Used when no session allowance has been saved from the CDN.
		/// </summary>
		int defaultNaggingSessionsCount = 10;

		public NaggingManager(){
			string lastIterationVersion = (string)MHPlayerPrefs.GetPref(PrefType.STRING,lastSavedAppVersion,string.Empty);

			System.Version lastInstalledVersion = null;
			System.Version currentInstalledVersion = null;
			// System.Version throws on an empty or malformed string, so each failed parse leaves
			// its value null and only logs.
			try{ currentInstalledVersion = new System.Version(ConfigManager.ConfigVersion.GetFullVersion()); } catch(Exception ex){ Log ("Except on current :" + ex.ToString()); }
			try{ lastInstalledVersion = new System.Version(lastIterationVersion); } catch(Exception ex){ Log ("Exception on last :" + ex.ToString()); }

			Log("Application.version is " + currentInstalledVersion +" saved version is "+ lastInstalledVersion);

			CheckLocalVersion(lastIterationVersion,lastInstalledVersion,currentInstalledVersion);
			CheckRemoteVersion(currentInstalledVersion);

			EventBus.Instance.Publish(new ProviderRequestAsync<NaggingManager>(this));
		}

		private void CheckLocalVersion(string lastVersionString,System.Version last, System.Version current){
			// Shows the screen when a previously saved remote version is newer than the installed
			// one, e.g. saved 1.3.0 against installed 1.2.0. Otherwise, including a first launch
			// with nothing saved, the view count goes back to 0.
			if(last != null && current != null && lastVersionString.Length > 0 && last > current){
				Log("setting should appear yes");
				shouldShowNaggingScreen = true;
			}else{
				Log ("reset count 0 and set should appear false");
				MHPlayerPrefs.SetPref(PrefType.INT, naggingKey, 0);
				shouldShowNaggingScreen = false;
			}
		}
		private void CheckRemoteVersion(System.Version current){
			helper = new NaggingJsonHelper ();
			// The callback saves the reported session allowance only when an update exists. It
			// stores LatestAppVersion in every case, so the local check on the next launch
			// compares against it.
			helper.CallCDNServer ((NaggingCDNJsonStruct structJson) => {

				System.Version newVersion = null;
				try{ newVersion = new System.Version(structJson.LatestAppVersion); } catch(Exception ex){ Log ("exception on last : " + ex.ToString()); }

				if(newVersion != null && current != null && newVersion > current){
					Log ("version from json is " + newVersion+"  should appeareeerer yes for "+structJson.SessionCountAvailable);
					MHPlayerPrefs.SetPref(PrefType.INT, naggingSessionsKey, structJson.SessionCountAvailable);
					shouldShowNaggingScreen = true;
				}else{
					Log("setting should appear no");
					shouldShowNaggingScreen = false;
				}
				MHPlayerPrefs.SetPref(PrefType.STRING,lastSavedAppVersion,structJson.LatestAppVersion);
			});
		}

		/// <summary>
		/// Read-modify-write of the stored counter; the modal increments it before reading
		/// shouldShowNaggingScreenCloseButtton.
		/// </summary>
		public void IncreaseNaggingScreenViewCount(){
			int currentNaggingCount = (int)MHPlayerPrefs.GetPref(PrefType.INT, naggingKey, 0);
			currentNaggingCount++;

			MHPlayerPrefs.SetPref(PrefType.INT, naggingKey, currentNaggingCount);
		}
	}
}
