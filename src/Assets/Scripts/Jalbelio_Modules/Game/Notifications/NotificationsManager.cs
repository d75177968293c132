/*
 * Schedules and cancels three local reminders: after a cooldown, during the first-time tutorial,
 * and after a daily free reward. Each uses a fixed id and a delay read in minutes from the
 * local-notifications module. Start checks that module, converts the delays to seconds, raises a
 * capped app-start counter and subscribes to event-bus messages. If the module is missing or
 * disabled, the game object is deactivated and nothing is subscribed. Every schedule goes through
 * a coroutine that cancels the same id first, so a new request replaces the pending one.
 */
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;

namespace Jalbelio.Notifications
{
	public class NotificationsManager : MHMonoBehaviour
	{
        string notificationTitle;
		private readonly int COOLDOWN_NOTIFICATION_ID = 1;
		private readonly int FTUE_NOTIFICATION_ID = 2;
		private readonly int DAILY_FREE_NOTIFICATION_ID = 3;
		private readonly string APP_START_COUNTER_KEY = "APP_START_COUNTER";

		/// <summary>
		/// These delays are in seconds and stay -1 unless Start finds the feature enabled.
		/// </summary>
		private int COOLDOWN_NOTIFICATION_DELAY = -1;
		private int FTUE_NOTIFICATION_DELAY = -1;
		private int DAILY_FREE_NOTIFICATION_DELAY = -1;
		
		void Start()
		{
			base.Start();
			bool featureEnabled = CheckIfEnabled();

			if (featureEnabled)
			{
                notificationTitle = ConfigManager.ConfigMain.App_name;
				// Minutes become seconds: after_cooldown_minutes of 30 gives 1800.
				COOLDOWN_NOTIFICATION_DELAY = GetMHModule<LocalNotificationsMHModule>().after_cooldown_minutes.AsInt * 60;
				FTUE_NOTIFICATION_DELAY = GetMHModule<LocalNotificationsMHModule>().after_ftue_minutes.AsInt * 60;
                DAILY_FREE_NOTIFICATION_DELAY = GetMHModule<LocalNotificationsMHModule>().after_free_magic_minutes.AsInt * 60;
				
				IncreaseAppStartCounter();
				AttachListeners();

                NotificationsProvider.Instance.LogLocalNotifications();
            }
		}

		protected bool CheckIfEnabled()
		{
			LocalNotificationsMHModule module = GetMHModule<LocalNotificationsMHModule>();
			// Besides returning the flag, this deactivates the game object when the module is
			// absent or off; the event handlers call it again on each event.
			if (module == null || module.enabled.AsBool == false)
			{
				gameObject.SetActive(false);
				return false;
			}

			return true;
		}

		#region listeners
		void AttachListeners()
		{
			EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, AtFtueManager);

			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);

			EventBus.Instance.AddListener<NotificationsChannel.ScheduleNotification>(this, AtScheduleNotificationEvent);
			EventBus.Instance.AddListener<NotificationsChannel.CancelNotification>(this, AtCancelNotificationEvent);

			EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this, ev => ScheduleCooldownNotification());
        }

		void AtFtueManager(ProviderRequestAsync<IFtueStorage> ev)
		{
			// During the first start the counter has just become 1, so the else branch cancels
			// only from the second start on.
			if (ev.instance.GetStepFor("main") == 1)
			{
				ScheduleFTUENotification();
			}
			else if (ev.instance.HasFinished("main") && GetAppStartCounter() > 1) // we don;t cancel the ftue notification because we didn't send it on first startup
			{
				StartCoroutine(CancelNotification(FTUE_NOTIFICATION_ID));
            }
		}

		void AtStartGame(GameChannel.StartGame e)
		{
			if (CheckIfEnabled())
			{
				ScheduleDailyFreeNotification();
			}
		}

		void AtScheduleNotificationEvent(NotificationsChannel.ScheduleNotification ev)
		{
			if (!CheckIfEnabled())
			{
				return;
			}

			// The two checks are independent, and any other notification type is ignored here.
			if (ev.notificationType == NotificationType.CooldownCleared) 
			{
				ScheduleCooldownNotification();
			}
			if(ev.notificationType == NotificationType.Debug)
			{
				ScheduleDebugNotification();
			}
		}

		void AtCancelNotificationEvent(NotificationsChannel.CancelNotification e)
		{
			// Only cooldown reminders can be cancelled through this event.
			if (e.notificationType == NotificationType.CooldownCleared)
			{
				StartCoroutine(CancelNotification(COOLDOWN_NOTIFICATION_ID));
			}
		}
		#endregion

		#region schedulers
		IEnumerator ScheduleNotification(int id, string title, string textBody, int delay)
		{
			// cancel notification, then yield a few frames for safety
			yield return StartCoroutine(CancelNotification(id));
			// In total the coroutine spans three frames of cancel, two before scheduling and two
			// after.
			yield return null;
			yield return null;
			NotificationsProvider.Instance.ScheduleLocalNotification(id, title, textBody, delay);
			yield return null;
			yield return null;
		}

		void ScheduleCooldownNotification()
		{
			string sb_cd_notif_tkey = "COOLDOWN_RESET_NOTIFICATION";
			string sb_cd_notif;
			Dictionary<string, string> tags = new Dictionary<string, string>();
			// Supplies the application_name tag for substitution into the localized text.
			tags.Add("application_name", ConfigManager.ConfigMain.App_name);

			sb_cd_notif = Language.Get(sb_cd_notif_tkey, tags);
			StartCoroutine(ScheduleNotification(COOLDOWN_NOTIFICATION_ID, notificationTitle, sb_cd_notif, COOLDOWN_NOTIFICATION_DELAY));
		}

		void ScheduleDailyFreeNotification()
		{
			string df_notif_tkey = "DAILY_FREE_NOTIFICATION";
			string df_notif;
			Dictionary<string, string> tags = new Dictionary<string, string>();
			tags.Add("application_name", ConfigManager.ConfigMain.App_name);

			df_notif = Language.Get(df_notif_tkey, tags);
            StartCoroutine(ScheduleNotification(DAILY_FREE_NOTIFICATION_ID, notificationTitle, df_notif, DAILY_FREE_NOTIFICATION_DELAY));
		}

		void ScheduleFTUENotification()
		{
			string ftue_notif;
			string ftue_notif_tkey = "FTUE_NOTIFICATION";
            Dictionary<string, string> tags = new Dictionary<string, string>();
			tags.Add("application_name", ConfigManager.ConfigMain.App_name);

			ftue_notif = Language.Get(ftue_notif_tkey, tags);
            StartCoroutine(ScheduleNotification(FTUE_NOTIFICATION_ID, notificationTitle, ftue_notif, FTUE_NOTIFICATION_DELAY));
		}

		void ScheduleDebugNotification()
		{
			string ftue_notif = ConfigManager.ConfigMain.App_name + " is waiting for you! Come back for a round of Solitaire!";
            int debug_delay = 5;
            // Reuses the FTUE id with a 5-second delay, so it cancels any pending tutorial
            // reminder.
            StartCoroutine(ScheduleNotification(FTUE_NOTIFICATION_ID, notificationTitle, ftue_notif, debug_delay));
		}

		IEnumerator CancelNotification(int notificationId)
		{
			yield return null;
			yield return null;
			yield return null;

			NotificationsProvider.Instance.CancelLocalNotification(notificationId);
        }
        #endregion

        #region app_start_counter

		public void IncreaseAppStartCounter()
		{
			int count = GetAppStartCounter();
			// The stored count rises 1, 2, 3, 4, 5 and then stays at 5.
			if (count < 5)
			{
				MHPlayerPrefs.SetPref(PrefType.INT, APP_START_COUNTER_KEY, count + 1);
			}
		}

		int GetAppStartCounter()
		{
			// Returns 0 when nothing has been stored yet.
			int count = (int)MHPlayerPrefs.GetPref(PrefType.INT, APP_START_COUNTER_KEY, 0);
			return count;
		}
		#endregion
	}
}
