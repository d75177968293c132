/*
 * Holds eight reward amounts read from module properties, each defaulting to "0": places 1, 2, 3
 * and every other place, once for the TOWER_DAILY leaderboard and once for all other types.
 * GetRewardAmountForRank picks the matching pair by rank, then the variant by leaderboard type,
 * and returns that property's integer value.
 */
using Jalbelio.Framework.Modules;
using SimpleJSON;
using Jalbelio.Leaderboard;


public class TowerLeaderboardRewardsMHModule : MHModule
{
    /// <summary>
    /// Values used for TOWER_DAILY; the first constructor argument is the property key exactly as
    /// written.
    /// </summary>
    public MHModuleProperty reward_place_1_regular = new MHModuleProperty("reaward_place_1", "0");
    public MHModuleProperty reward_place_2_regular = new MHModuleProperty("reaward_place_2", "0");
    public MHModuleProperty reward_place_3_regular = new MHModuleProperty("reaward_place_3", "0");
    public MHModuleProperty reward_place_other_regular = new MHModuleProperty("reaward_place_other", "0");

    /// <summary>
    /// Values used for every leaderboard type other than TOWER_DAILY.
    /// </summary>
    public MHModuleProperty reward_place_1_hof = new MHModuleProperty("reaward_place_1_hof", "0");
    public MHModuleProperty reward_place_2_hof = new MHModuleProperty("reaward_place_2_hof", "0");
    public MHModuleProperty reward_place_3_hof = new MHModuleProperty("reaward_place_3_hof", "0");
    public MHModuleProperty reward_place_other_hof = new MHModuleProperty("reaward_place_other_hof", "0");

    public int GetRewardAmountForRank(int rank, LeaderboardTypes.Types ldbType)
    {
        // Ranks 1 to 3 have their own amounts; any other value, including 0 or a negative rank,
        // takes the other-place amount. Example: rank 7 on TOWER_DAILY returns
        // reward_place_other_regular.AsInt.
        switch (rank)
        {
            case 1:
                // Only TOWER_DAILY reads the regular amounts; every other type value falls through
                // to the hof ones.
                if (ldbType == LeaderboardTypes.Types.TOWER_DAILY) {
                    return reward_place_1_regular.AsInt;
                }
                else
                {
                    return reward_place_1_hof.AsInt;
                }
            case 2:
                if (ldbType == LeaderboardTypes.Types.TOWER_DAILY)
                {
                    return reward_place_2_regular.AsInt;
                }
                else
                {
                    return reward_place_2_hof.AsInt;
                }
            case 3:
                if (ldbType == LeaderboardTypes.Types.TOWER_DAILY)
                {
                    return reward_place_3_regular.AsInt;
                }
                else
                {
                    return reward_place_3_hof.AsInt;
                }
            // Shared amount for every rank past 3, still split by leaderboard type.
            default:
                if (ldbType == LeaderboardTypes.Types.TOWER_DAILY)
                {
                    return reward_place_other_regular.AsInt;
                }
                else
                {
                    return reward_place_other_hof.AsInt;
                }
        }
    }
}
