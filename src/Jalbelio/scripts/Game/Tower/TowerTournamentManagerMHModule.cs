/*
 * Creates the tower tournament manager when the app starts; the manager wires itself to the event
 * bus and publishes itself in its constructor.
 */
using System;
using UnityEngine;
using Jalbelio.Tower;

[Serializable]
public class TowerTournamentManagerMHModule : BaseTournamentManagerMHModule
{
    private TowerTournamentManager tournamentManager;

    public override void AtStartApp()
    {
        tournamentManager = new TowerTournamentManager();
        if (tournamentManager == null)
        {
            throw new UnityException("Could not instantiate TowerTournamentManager!");
        }
    }
}
