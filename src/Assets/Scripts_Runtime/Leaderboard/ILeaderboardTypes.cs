namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// Tells which leaderboard the game plays for now; announced as a sticky provider.
	/// </summary>
	public interface ILeaderboardTypes
	{
		LeaderboardTypes.Types GetCurrentLeaderboardType();
	}
}
