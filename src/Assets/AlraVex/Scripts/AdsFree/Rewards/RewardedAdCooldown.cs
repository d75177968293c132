/*
 * Limits how many diamond rewarded ads can be watched per session and per day, using settings from
 * RewardedAdMHModule. The session count lives in a field and is reset only by ResetSessionLimit.
 * The daily count lives in player prefs next to a date stamp that triggers its reset. A claim is
 * allowed only while both limits pass, and AtClaim records the claim and publishes
 * RewardWasClaimed. Exceptions are logged, and in the checks they count as not allowed.
 */
using Jalbelio.Events;
using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Currencies.Rewards;
using DRADAFEN;
using Jalbelio.Currencies;

namespace Jalbelio.AdsFree {
	public class RewardedAdCooldownDiamonds : MHObject, IFreeCurrencyReward {
		protected int sessionAdsWatched = 0;
		protected RewardedAdMHModule moduleInstance;
		protected string key_date = "ads_free_unix";
		protected string key_count = "ads_free_watched";

		public RewardedAdCooldownDiamonds () {

			// The module may be null; both checks then return false, and SetLastClaim and ToString
			// end up in their catch blocks.
			moduleInstance = MHObject.GetMHModule<RewardedAdMHModule>();
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<RewardedAdCooldownDiamonds>(this));
		}

		/// <summary>
		/// True when the module exists and either the session limit is off or the watched count is
		/// below the maximum: with a max of 3, 2 watched passes and 3 watched fails.
		/// </summary>
		protected bool CanSeeAdsSessionLimit() {
			try {
				return moduleInstance != null &&
					(!moduleInstance.session_limit_enabled.AsBool ||
					moduleInstance.session_limit_max_count.AsInt > sessionAdsWatched);
			} catch (Exception e) {
				Debug.LogException (e);
				return false;
			}
		}

		protected bool CanSeeAdsHoursLimit() {
			try {
				int now = DateTimeUtil.GetUnixTimestampDate();
				int old = (int)MHPlayerPrefs.GetPref (PrefType.INT, key_date, 0);
				
				// A stored stamp below the current one, including the default 0 when nothing is
				// saved, starts a new period: the stamp is rewritten and the count deleted before
				// the comparison.
				if (old < now) {
					this.Log<string>("Reset daily limit because now "+now.ToString()+" > old "+old.ToString());
					ResetDailyLimit ();
				}

				return moduleInstance != null &&
					(!moduleInstance.daily_limit_enabled.AsBool ||
					moduleInstance.daily_limit_max_count.AsInt > (int)MHPlayerPrefs.GetPref (PrefType.INT, key_count, 0));
			} catch (Exception e) {
				Debug.LogException (e);
				return false;
			}
		}

		public bool CanSeeMoreAds () {	
			// The daily check runs first on every call, so its reset still happens when the
			// session limit is the one that blocks.
			return CanSeeAdsHoursLimit () && CanSeeAdsSessionLimit ();
		}

		public void ResetDailyLimit() {
			try {
				int now = DateTimeUtil.GetUnixTimestampDate();
				MHPlayerPrefs.SetPref (PrefType.INT, key_date, now);
				MHPlayerPrefs.DeletePref (key_count);
			} catch (Exception e) {
				Debug.LogException (e);
			}
		}

		public void ResetSessionLimit() {
			sessionAdsWatched = 0;
		}

		public bool CanBeClaimed ()
		{
			return CanSeeMoreAds ();
		}

		public void AtClaim (CurrencyPackage package)
		{
			try {
				SetLastClaim ();
				EventBus.Instance.Publish (new Jalbelio.Currencies.CurrenciesChannel.RewardWasClaimed<RewardedAdCooldownDiamonds> (this, package));
			} catch (Exception e) {
				Debug.LogException (e);
			}
		}

		/** we disable countdown logic**/
		public int GetRemainingSeconds ()
		{
			return -1;
		}

		public CurrencyName GetCurrencyType ()
		{
			return CurrencyName.Diamonds;
		}

		public int GetQuantity ()
		{
			return -1;
		}

		public void SetLastClaim(int secondsAgo = 0) {
			try {
				sessionAdsWatched++;

				// Equality rather than >= publishes the limit event only on the claim that reaches
				// the maximum.
				if (moduleInstance.session_limit_enabled.AsBool && 
						sessionAdsWatched == moduleInstance.session_limit_max_count.AsInt) {
					EventBus.Instance.Publish(new RewardedAdChannel.RewardedAdLimitReached(RewardedAdLimitType.Session, CurrencyName.Diamonds));
				}

				int count = (int)MHPlayerPrefs.GetPref (PrefType.INT, key_count, 0);
				count++;

				if (moduleInstance.daily_limit_enabled.AsBool &&
						count == moduleInstance.daily_limit_max_count.AsInt) {
					EventBus.Instance.Publish(new RewardedAdChannel.RewardedAdLimitReached(RewardedAdLimitType.Daily, CurrencyName.Diamonds));
				}

				// Written under the literal key that equals key_count's initial value. Example:
				// stored 4 with a daily max of 5 becomes 5 and publishes Daily, and later checks
				// fail because 5 is not below 5.
				MHPlayerPrefs.SetPref (PrefType.INT, "ads_free_watched", Mathf.Max(1, count));

			} catch (Exception e) {
				Debug.LogException (e);
			}			
		}

		public override string ToString ()
		{
			try {
				return string.Format ("[AdsFreeCooldownDiamonds: session:{0}/{1} daily:{2}/{3}", 
					this.sessionAdsWatched, 
					this.moduleInstance.session_limit_max_count.AsInt,
					MHPlayerPrefs.GetPref (PrefType.INT, "ads_free_watched", 0), 
					this.moduleInstance.daily_limit_max_count.AsInt);
			} catch (Exception e) {
				Debug.LogException (e);
				// Returned when formatting throws, for example when there is no module instance.
				return "AdsFreeCDError";
			}
		}
	}
}
