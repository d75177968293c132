/*
 * Module that exposes the versus tournament limits (defaults: 3 wins, 1 magic, 10 undo) and
 * creates the tournament manager at app start; constructing it runs the base manager's legacy save
 * migration.
 */
using System;
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.VersusSolitaire;

[Serializable]
public class VersusTournamentMHModule : BaseTournamentManagerMHModule {

    public MHModuleProperty max_wins = new MHModuleProperty("max_wins", 3);
    public MHModuleProperty magic_tournament = new MHModuleProperty("magic_tournament", 1);
    public MHModuleProperty undo_tournament = new MHModuleProperty("undo_tournament", 10);
    
    private VersusTournamentManager tournamentManager;

    public VersusTournamentMHModule() {
    }

    public override void AtStartApp() {
                     
        tournamentManager = new VersusTournamentManager();
        if (tournamentManager == null) {
            throw new UnityException("Could not instantiate VersusTournamentManager!");
        }
    }
}
