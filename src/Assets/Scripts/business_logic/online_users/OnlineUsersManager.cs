/*
 * Produces a simulated count of online users for display, with limits, three start hours and a
 * per-call jitter read from OnlineUsersMHModule. When the module is disabled the manager
 * deactivates its GameObject and does nothing else; otherwise it publishes itself as a provider
 * and caches the hour boundaries and jitter in Init. GetOnlineUsers draws a base count once, from
 * a band chosen by the current local hour, and stores it. Every call then adds a fresh random
 * jitter and clamps the sum to [min_users, max_users].
 */
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.Modules;
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class OnlineUsersMHModule : MHModule
{
	public MHModuleProperty min_users = new MHModuleProperty("min_users", 1300);
	public MHModuleProperty max_users = new MHModuleProperty("max_users", 2400);

	/// <summary>
	/// Init reads interval_1 as the night start, interval_2 as the morning start and interval_3 as
	/// the evening start, all as hours of the local clock.
	/// </summary>
	public MHModuleProperty interval_1_start_hour = new MHModuleProperty("interval_1", 0);
	public MHModuleProperty interval_2_start_hour= new MHModuleProperty("interval2", 9);
	public MHModuleProperty interval_3_start_hour = new MHModuleProperty("interval_3", 18);
	
	/// <summary>
	/// Jitter amplitude: each GetOnlineUsers call shifts the cached base by a random amount within
	/// plus or minus this value.
	/// </summary>
	public	MHModuleProperty round_modifer = new MHModuleProperty("round_modifier", 70);
}

namespace AlraVex
{
	public class OnlineUsersManager : MHMonoBehaviour
	{
		bool onlineUsersManagerAlreadyInit = false;
		
		int nightStart = -1;
		int morningStart = -1;
		int eveningStart = -1;
		float roundModifier = -1;
		/// <summary>
		/// Cached base count; any value of zero or less means it has not been drawn yet.
		/// </summary>
		int numberOfUsersBasedOnLocalTime = -1;

		void Start ()
		{
			base.Start();

			// A disabled module leaves the object inactive, so it is never published as a provider
			// and Init never runs here.
			if (!GetMHModule<OnlineUsersMHModule>().enabled.AsBool)
			{
				this.gameObject.SetActive(false);
				return;
			}
			
			EventBus.Instance.Publish(new ProviderRequestAsync<OnlineUsersManager>(this));
			
			Init ();
		}

		private void OnDestroy()
		{
			this.onlineUsersManagerAlreadyInit = false;
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void Init ()
		{
			// Repeated calls keep the values cached by the first call.
			if (this.onlineUsersManagerAlreadyInit)
			{
				return;
			}
			roundModifier = GetMHModule<OnlineUsersMHModule>().round_modifer.AsInt;

			nightStart = GetMHModule<OnlineUsersMHModule>().interval_1_start_hour.AsInt;
			morningStart = GetMHModule<OnlineUsersMHModule>().interval_2_start_hour.AsInt;
			eveningStart = GetMHModule<OnlineUsersMHModule>().interval_3_start_hour.AsInt;

			this.onlineUsersManagerAlreadyInit = true;
		}

		public int GetOnlineUsers()
		{
			int minUsersPerDay = GetMHModule<OnlineUsersMHModule>().min_users.AsInt;
			int maxUsersPerDay = GetMHModule<OnlineUsersMHModule>().max_users.AsInt;

			int countModifierPerRound = GetCountModifierPerRound();

			// The base is drawn only on the first call (or while it is not positive), so
			// successive calls differ only by the jitter.
			numberOfUsersBasedOnLocalTime = numberOfUsersBasedOnLocalTime <= 0 ? GetUsersBasedOnLocalTime(minUsersPerDay, maxUsersPerDay) : numberOfUsersBasedOnLocalTime;

			// Clamp to the configured limits. Example with min 1300, max 2400, base 2390 and
			// jitter +60: 2450 becomes 2400.
			int finalUsers = Mathf.Max(minUsersPerDay, Mathf.Min(maxUsersPerDay, numberOfUsersBasedOnLocalTime + countModifierPerRound));

			return finalUsers;
		}

		private int GetUsersBasedOnLocalTime(int minOnlineUsers, int maxOnlineUsers)
		{
			Logger.Info("online users getting users based on local time from " + minOnlineUsers + " to " + maxOnlineUsers);
			
			// With min 1300 and max 2400: middle is 1850 and internalRange is 366, so the day band
			// is 1666 to 2033.
			int middleOnlineUsers = (minOnlineUsers + maxOnlineUsers) / 2;
			int internalRange = (maxOnlineUsers - minOnlineUsers) / 3;

			// Fallback draw over the full range, kept when the current hour falls in none of the
			// three bands; the int overload of Random.Range excludes its maximum.
			int currentOnlineUsers = UnityEngine.Random.Range(minOnlineUsers, maxOnlineUsers);

			if (currentOnlineUsers == 0)
			{
				Debug.LogError("currentOnlineUsers is 0 minOnlineUsers, maxOnlineUsers");
				return maxOnlineUsers;
			}

			DateTime now = System.DateTime.Now;

			//Evening interval
			if (now.Hour >= this.eveningStart)
			{
				// Evening is any hour at or after eveningStart and draws from the upper half; the
				// three checks are not exclusive, so if configured hours overlap the last matching
				// one wins.
				currentOnlineUsers = UnityEngine.Random.Range(middleOnlineUsers, maxOnlineUsers);
			}

			//Night interval
			if (now.Hour >= this.nightStart && now.Hour < this.morningStart)
			{
				// Night is [nightStart, morningStart) and draws from the lower half.
				currentOnlineUsers = UnityEngine.Random.Range(minOnlineUsers, middleOnlineUsers);
			}

			//Day interval
			if (now.Hour >= this.morningStart && now.Hour < this.eveningStart)
			{
				// Day is [morningStart, eveningStart) and draws from the middle third of the
				// range.
				currentOnlineUsers = UnityEngine.Random.Range((minOnlineUsers + internalRange), (maxOnlineUsers - internalRange));
			}

			if (currentOnlineUsers == 0)
			{
				Debug.LogError("onlineUsers is 0 (time range)");
				return maxOnlineUsers;
			}

			return currentOnlineUsers;
		}

		private int GetCountModifierPerRound()
		{
			// The float overload includes both ends, and the cast truncates toward zero, so a
			// modifier of 70 yields -70 to 70.
			int modifiedRange = (int) UnityEngine.Random.Range(-roundModifier, roundModifier);

			return modifiedRange;
		}
	}
}
