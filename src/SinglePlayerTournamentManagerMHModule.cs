using System;
using AlraVex;

/// <summary>
/// Creates the single player tournament manager.
/// </summary>
[Serializable]
public class SinglePlayerTournamentManagerMHModule : BaseTournamentManagerMHModule
{
	private SinglePlayerTournamentManager tournamentManager;

	/// <summary>
	/// A new SinglePlayerTournamentManager is created on every app start, held only in this private
	/// field.
	/// </summary>
	public override void AtStartApp()
	{
		tournamentManager = new SinglePlayerTournamentManager();
	}
}
