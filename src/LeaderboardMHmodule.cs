/*
 * A module that picks a matching leaderboard-types manager and leaderboard manager at app start
 * from the leaderboard_type property. The supported values are default, tower and instant. Any
 * other value throws, so a misconfigured type stops startup.
 */
using System;
using UnityEngine;
using Jalbelio.Framework.Modules;

[Serializable]
public class LeaderboardManagerMHModule : MHModule
{
	/// <summary>
	/// Values are read as strings, so a property set to tower selects the tower pair in AtStartApp.
	/// </summary>
	public MHModuleProperty leaderboard_type = new MHModuleProperty("leaderboard_type", "default");
    public MHModuleProperty use_facebook_avatar = new MHModuleProperty("use_facebook_avatar", "false");
    public MHModuleProperty clear_data_on_new_request = new MHModuleProperty("clear_data_on_new_request", "false");

    private Jalbelio.Leaderboard.ILeaderboardTypes ldbTypesManager;
    private Jalbelio.Leaderboard.LeaderboardBase leaderboardManager;

	#region MHModule calls
	public override void AtStartApp()
	{
		// The comparison is exact, so Default or a value with a trailing space falls to the
		// throwing branch.
		switch(leaderboard_type.AsString)
		{
        case "default":
			ldbTypesManager = new Jalbelio.Leaderboard.LeaderboardTypesManager();
			leaderboardManager = new Jalbelio.Leaderboard.LeaderboardManager();
			break;
		case "tower":
			ldbTypesManager = new Jalbelio.Tower.TowerLeaderboardTypeManager();
			leaderboardManager = new Jalbelio.Leaderboard.TowerLeaderboardManager();
			break;
		case "instant":
			ldbTypesManager = new Jalbelio.Leaderboard.DailyCILLeaderboardTypeManager();
			leaderboardManager = new Jalbelio.Leaderboard.DailyCILLeaderboardManager();
			break;
		default:
			throw new UnityException("Unknown leaderboard type!");
		}

		if(ldbTypesManager == null)
		{
            throw new UnityException("Cound not create instance of LeaderboardTypesManager!");
		}

		if(leaderboardManager == null)
		{
            throw new UnityException("Could not create LeaderboardManager!");
		}
	}
	#endregion
}
