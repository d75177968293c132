/*
 * Publishes itself as the ILeaderboardTypes provider when constructed and always reports
 * TOWER_DAILY as the current type.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class DailyCILLeaderboardTypeManager : MHObject, ILeaderboardTypes
	{
		public DailyCILLeaderboardTypeManager()
		{
			EventBus.Instance.Publish(new ProviderRequestAsync<ILeaderboardTypes>(this));
		}

		public LeaderboardTypes.Types GetCurrentLeaderboardType()
		{
			return LeaderboardTypes.Types.TOWER_DAILY;
		}

	}
}
