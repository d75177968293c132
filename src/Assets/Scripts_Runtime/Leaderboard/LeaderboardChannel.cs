/*
 * Defines the event types published on the leaderboard channel. These are a rank update that
 * carries the leaderboard type and its latest server data, and two empty notices for a leaderboard
 * modal opening and closing.
 */
using Jalbelio.Events;
using Jalbelio.Leaderboard;

public class LeaderboardChannel : GameEvent
{
    public string channelName = "LeaderboardChannel";

    public class RankUpdate : LeaderboardChannel
    {
        /// <summary>
        /// Both properties have private setters, so a rank update cannot change after it is
        /// constructed.
        /// </summary>
        public RankUpdate(LeaderboardTypes.Types type, LeaderboardRanksServerData data)
        {
            this.type = type;
            this.latest = data;
        }
        public LeaderboardTypes.Types type { get; private set; }
        public LeaderboardRanksServerData latest { get; private set; }
    }
	public class NewLeadearboardModalOpened : LeaderboardChannel
	{
	}
	public class NewLeadearboardModalClosed : LeaderboardChannel
	{
	}

}
