/*
 * Schedules one local notification for the reset of a single leaderboard, and keeps a short
 * history of the local hours at which the player opens the app. On start it loads that history
 * from player prefs and updates it. If the leaderboard-notification module is enabled, it then
 * subscribes to event-bus messages; otherwise it deactivates its game object. Rank updates trigger
 * scheduling, either at the reset time itself or, when the module asks for it, at the stored login
 * hour nearest the reset hour. A resume after a long enough pause adds a login hour and refreshes
 * the stored last-login date.
 */
using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;
using UnityEngine;
using System;
using System.Text;
using Jalbelio;

namespace Jalbelio.Notifications
{
	public class LeaderboardNotificationsManager : MHMonoBehaviour
	{
		/// <summary>
		/// These two player-prefs keys hold the stored login-hour array and the full date string of
		/// the last start or resume.
		/// </summary>
		private const string lastLoginTimesKey = "ppKeyLastLoginTimes";
		private const string lastLoginDateFullKey = "ppKeyLastLoginDateFull";
		/// <summary>
		/// The id is fixed, so every schedule and cancel here targets the same pending leaderboard
		/// notification.
		/// </summary>
		private const int ldbResetNotificationId = 4;

		/// <summary>
		/// Holds the local hours of past logins, sized by the user-manager module's count and
		/// written back to player prefs after each addition.
		/// </summary>
		private Buffer<int> lastLoginTimes;

		public Jalbelio.Leaderboard.LeaderboardTypes.Types leaderboardType;
		public string notificationTitleKey = "DAILY_LDB_RESET_NOTIFICATION_TITLE";
		public string notificationTextKey = "DAILY_LDB_RESET_NOTIFICATION";
		public bool useAppNameAsNotificationTitle = false;

		private LeaderboardBase ldbManager;
		private LeaderboardNotificationsMHModule module;
		/// <summary>
		/// Set while the ScheduleNotification coroutine runs; a request that arrives meanwhile is
		/// dropped, not queued.
		/// </summary>
		private bool creatingNotification;

		void Start()
		{
			base.Start();

			// This runs before the enabled check, so login hours are recorded even when the
			// feature is off. It throws if the user-manager module is missing, which ends Start
			// before the provider request below.
			LoadLastLoginTimes();
			var feature_enabled = true;
			module = MHMonoBehaviour.GetMHModule<LeaderboardNotificationsMHModule>();
			if (module == null || !module.enabled.AsBool)
			{
				feature_enabled = false;
			}

			if (feature_enabled)
			{
				AddListners();
			}
			else
			{
				gameObject.SetActive(false);
			}

			// Published in both branches, so other code can obtain this instance even when the
			// feature is disabled.
			EventBus.Instance.Publish(new ProviderRequestAsync<LeaderboardNotificationsManager>(this));
		}

		void AddListners()
		{
			// Until the leaderboard provider answers, ldbManager stays null and rank updates are
			// ignored.
			EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this,
				delegate(ProviderRequestAsync<LeaderboardBase> e) {
					ldbManager = e.instance; 
				});
			
			EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, delegate(LeaderboardChannel.RankUpdate e) {
				AtLeaderboardDataUpdate();
			});

			EventBus.Instance.AddListener<NotificationsChannel.ScheduleNotification>(this, delegate(NotificationsChannel.ScheduleNotification e) {
				AtScheduleNotification(e.notificationType, e.forcedNotificationDelay);
			});

			EventBus.Instance.AddListener<NotificationsChannel.CancelNotification>(this, delegate(NotificationsChannel.CancelNotification e) {
				AtCancelNotification(e.notificationType);
			});
			
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPause);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResume);
		}

		void AtLeaderboardDataUpdate()
		{
			this.Log("AtLeaderboardDataUpdate");
			
			if (ldbManager != null && ldbManager.HasRanksFor(leaderboardType)) {
				ScheduleLeaderboardLocalNotification(ldbManager.GetLatestRank(leaderboardType).GetSecondsUntilReset());
			}
		}
		
		void ScheduleLeaderboardLocalNotification(int secondsUntilReset)
		{
			int secondsUntilNotification = secondsUntilReset;

			// The reset moment is turned into a local hour; the delay then runs from now to the
			// stored login hour that the helper picks as closest to it.
			if (module.use_last_login_times.AsBool)
			{
				int hourOfLdbReset = DateTimeUtil.GetLocalHour(DateTime.Now.AddSeconds(secondsUntilReset));
				secondsUntilNotification = LeaderboardNotificationsHelper.SecondsToDesiredTime(DateTime.Now, LeaderboardNotificationsHelper.GetClosestHour(lastLoginTimes.ToArray(), hourOfLdbReset));				
			}

			StartCoroutine(ScheduleNotification(ldbResetNotificationId, GetNotificationTitle(), GetNotificationBody(), secondsUntilNotification));
		}

		IEnumerator ScheduleNotification(int id, string title, string textBody, int delay)
		{
			if (creatingNotification)
				yield break;

			creatingNotification = true;

			// Cancels the pending notification with this id and waits two frames. It then
			// schedules the new one and waits one more frame before accepting another request.
			NotificationsProvider.Instance.CancelLocalNotification(id);
			yield return true;
			yield return true;
			NotificationsProvider.Instance.ScheduleLocalNotification(id, title, textBody, delay);
			yield return true;
			creatingNotification = false;
		}

		/// <summary>
		/// Forced schedules pass the event's delay straight through, with no login-hour adjustment
		/// and no cancel first. An event built with the one-argument constructor carries a delay of
		/// 0.
		/// </summary>
		void AtScheduleNotification(NotificationType notificationType, int forcedDelay)
		{
			if (notificationType != NotificationType.LeaderboardReset)
				return;

			NotificationsProvider.Instance.ScheduleLocalNotification(
				ldbResetNotificationId, 
				GetNotificationTitle(), 
				GetNotificationBody(), 
				forcedDelay);
		}

		void AtCancelNotification(NotificationType notificationType)
		{
			if (notificationType != NotificationType.LeaderboardReset)
				return;

			NotificationsProvider.Instance.CancelLocalNotification(ldbResetNotificationId);
		}

		#region notification_strings
		string GetNotificationTitle()
		{
			string title = ConfigManager.ConfigMain.App_name;
			if (!useAppNameAsNotificationTitle)
			{
				title = Language.Get(notificationTitleKey);
            }

			return title;
		}
		
		string GetNotificationBody()
		{
			string desc = Language.Get(notificationTextKey);

			return desc;
		}
		#endregion

		#region lastLoginTimes
		void LoadLastLoginTimes()
		{
			// This local is the user-manager module, not the field of the same name. Its count
			// sizes the buffer, and its minimum duration decides which starts count as new
			// sessions.
			UserManagerMHModule module = GetMHModule<UserManagerMHModule>();
			if (module == null)
				throw new UnityException("UserManager started without UserManagerMHModule ?");

			lastLoginTimes = new Buffer<int>(module.last_login_times_count.AsInt);
			int[] storedArray = (int[])MHPlayerPrefs.GetPrefArray(PrefType.INT_ARRAY, lastLoginTimesKey);
			if (storedArray != null && storedArray.Length > 0)
			{
				for (int i = 0; i < storedArray.Length; i++)
				{
					lastLoginTimes.Add(storedArray[i]);
				}
			}

			if (MHPlayerPrefs.HasKey(lastLoginDateFullKey))
			{
				try
				{
					// The time elapsed since the stored date is treated as time in background. If
					// parsing fails, the error is only logged and no login hour is added for this
					// start.
					var storedDate = DateTime.Parse((string)MHPlayerPrefs.GetPref(PrefType.STRING, lastLoginDateFullKey, ""));
					int secondsInBackground = (int)DateTime.Now.Subtract(storedDate).TotalSeconds;
					SaveLoginTime(secondsInBackground, false);
				}
				catch(Exception e)
				{
					this.Log("Could not parse last login date! " + e.Message);
                }
			}
			else
			{
				// On a first run with no stored date, passing one more than the minimum makes
				// SaveLoginTime accept it: a minimum of 300 gives 301, so the current hour is
				// recorded.
				SaveLoginTime(module.new_session_minimum_duration.AsInt + 1, false);
				
			}

			// Written after the check, so the next start measures its gap from now.
			MHPlayerPrefs.SetPref(PrefType.STRING, lastLoginDateFullKey, DateTime.Now.ToString());
		}

		public string LastLoginTimesString
		{
			get
			{
				// Each stored hour is followed by a comma, including the last one.
				int[] times = lastLoginTimes.ToArray();
				if (times != null && times.Length > 0)
				{
					StringBuilder builder = new StringBuilder();
					for (int i = 0; i < times.Length; i++)
					{
						builder.Append(DateTimeUtil.PrettyPrintLocalHour(times[i]))
							.Append(",");
					}

					return builder.ToString();
				}
				else
				{
					return "NO saved last logins";
                }

				
			}
		}

		public void LogLastLoginTimes()
		{
			this.Log(LastLoginTimesString);
		}

		void SaveLoginTime(int secondsInBackground, bool updatePlayerProperty = true)
		{
			this.Log("Saving login time after " + secondsInBackground + " seconds in background!");
			var module = GetMHModule<UserManagerMHModule>();
            // A shorter gap counts as the same session and leaves the history unchanged.
            if (secondsInBackground < module.new_session_minimum_duration.AsInt)
                return;

            // Only the hour is kept, so logins on different days at the same hour add equal
            // values.
            int currentTime = DateTimeUtil.GetLocalHour();
            lastLoginTimes.Add(currentTime);

            this.Log("Saved " + DateTimeUtil.PrettyPrintLocalHour(currentTime) + " login time!");

            SaveLoginTimesToDevice();
            EventBus.Instance.Publish(new NotificationsChannel.LoginTimesUpdated(LastLoginTimesString));
        }

		void SaveLoginTimesToDevice()
		{
			MHPlayerPrefs.SetPref(PrefType.INT_ARRAY, lastLoginTimesKey, lastLoginTimes.ToArray());
		}

		#endregion
	

		#region Session and BG logic
		void AtApplicationPause(ApplicationChannel.ApplicationPaused e)
		{
		}

		void AtApplicationResume(ApplicationChannel.ApplicationResumed e)
		{
			// The pause handler does nothing, so the stored date is refreshed only here and at
			// start. The gap measured on the next cold start therefore runs from the last start or
			// resume.
			SaveLoginTime(e.secondsPaused);
			MHPlayerPrefs.SetPref(PrefType.STRING, lastLoginDateFullKey, DateTime.Now.ToString());
        }
		#endregion

    }
}
