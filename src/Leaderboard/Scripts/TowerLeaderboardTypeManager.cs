/*
 * Decides which tower board the player is on from the tower storage's hall-of-fame flag, and
 * publishes itself as the ILeaderboardTypes provider when constructed.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerLeaderboardTypeManager : MHObject, ILeaderboardTypes
    {
        private PlayerStorageTowerBase storageManager;

        public TowerLeaderboardTypeManager()
        {
            Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (e) =>
            {
                storageManager = e.instance;
            });

            Events.EventBus.Instance.Publish(new Events.StickyChannel.ProviderRequestAsync<ILeaderboardTypes>(this));

        }

        public LeaderboardTypes.Types GetCurrentLeaderboardType()
        {
            // Returns TOWER_DAILY until storage arrives, or while the flag is off.
            if (storageManager != null && storageManager.HallOfFameTournament)
                return LeaderboardTypes.Types.TOWER_HOF;
            return LeaderboardTypes.Types.TOWER_DAILY;
        }
    }
}
