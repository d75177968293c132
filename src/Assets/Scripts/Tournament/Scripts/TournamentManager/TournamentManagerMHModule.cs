/*
 * A module with two properties, a cooldown defaulting to 15*60 = 900 seconds and seven opponents
 * by default. It creates a TournamentManager when the app starts and keeps the base module's slug.
 */
using Jalbelio.Framework.Modules;
using AlraVex;
using UnityEngine;

[System.Serializable]
public class TournamentManagerMHModule : BaseTournamentManagerMHModule
{
    private TournamentManager tournamentManager;

    public MHModuleProperty cooldown_time_seconds_to_wait = new MHModuleProperty("cooldown_time_seconds_to_wait", 15 * 60);
    public MHModuleProperty number_of_opponents = new MHModuleProperty("number_of_opponents", 7);

    public override void AtStartApp()
    {
        tournamentManager = new TournamentManager();

        if (tournamentManager == null)
        {
            throw new UnityException("Cound not create instance of TournamentManager!");
        }
    }
}
