/*
 * Lists the leaderboard kinds and provides an ILeaderboardTypes service that always reports
 * GLOBAL_WEEKLY as the current type.
 */
using BestHTTP;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTypes : MHObject
    {
        public enum Types
        {
            GLOBAL_WEEKLY,
            TOWER_DAILY,
            TOWER_HOF,
        }

        public static bool isResetable(Types type)
		{
			// Returns true for every type, including TOWER_HOF.
			return true;
		}
    }

	public class LeaderboardTypesManager : MHObject, ILeaderboardTypes
	{
        public LeaderboardTypesManager()
		{
			// Creating an instance publishes it as the ILeaderboardTypes provider, so listeners
			// waiting on that request receive it.
			EventBus.Instance.Publish(new ProviderRequestAsync<ILeaderboardTypes>(this));
		}

		public LeaderboardTypes.Types GetCurrentLeaderboardType()
		{
			return LeaderboardTypes.Types.GLOBAL_WEEKLY;
		}
	}
}
