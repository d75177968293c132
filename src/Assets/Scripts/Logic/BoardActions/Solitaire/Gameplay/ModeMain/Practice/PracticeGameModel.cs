/*
 * Tournament model for a single-player practice game: it reports one player and one round, returns
 * the fixed round index, hands back the shuffle given at construction, and counts as finished once
 * the stored match has a winner.
 */
using Jalbelio.Base;
using AlraVex;
using System.Collections.Generic;

public class PracticeGameModel : MHObject, ITournament
{
	ShuffleModel roundShuffle;
	
	public static int PRACTICE_ROUND_INDEX = 0;

	private PlayerMatch practiceMatch;

	public PracticeGameModel(List<Player> players, ShuffleModel roundShuffle)
	{
		this.roundShuffle = roundShuffle;
	}

	public ShuffleModel GetCurrentShuffle()
	{
		return roundShuffle;
	}


	public int GetNumberOfPlayers()
	{
		return 1;
	}

	public int GetNumberOfRounds()
	{
		return 1;
	}

	public int GetRoundNumber()
	{
		return PRACTICE_ROUND_INDEX;
	}

	public PlayerMatch GetPracticeMatch()
	{
		return practiceMatch;
	}

	public void SetTournamentPlayerMatches(PlayerMatch practiceMatch)
	{
		this.practiceMatch = practiceMatch;
	}

	/// <summary>
	/// Precondition: SetTournamentPlayerMatches must have stored a match before this is called.
	/// </summary>
	public bool IsFinishedWithFinalePlayed()
	{
		return practiceMatch.HasWinner();
	}

	public TournamentType GetTournamentType()
	{
		return TournamentType.Practice;
	}
}
