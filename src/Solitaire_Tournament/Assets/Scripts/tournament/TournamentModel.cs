/*
 * Holds one tournament's players, the shuffle for each round and the bracket of matches for each
 * round, with rounds numbered from 1. The current round is not stored: it equals the number of
 * round match lists held, and the shuffle and match lookups index by round minus one.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;

namespace AlraVex
{
    public class TournamentModel : MHObject, ITournament
    {
        protected List<Player> players;

        protected List<ShuffleModel> roundShuffles;

        //defines which player will play against whom at each round - info here so the entire tournament can display its graphics
        protected List<List<PlayerMatch>> tournamentPlayerMatches;

        protected int numberOfRounds;

        public TournamentModel(List<Player> players, List<ShuffleModel> roundShuffles, int maxNumberOfRounds)
        {
            this.players = players;
            this.roundShuffles = roundShuffles;
            this.numberOfRounds = maxNumberOfRounds;
        }

        public int GetNumberOfPlayers()
        {
            return players.Count;
        }

        public int GetRoundNumber()
        {
            // Throws while the match list is still null, before SetTournamentPlayerMatches; the
            // list reference is stored as given, so rounds appended to it through another
            // reference raise this count.
            return tournamentPlayerMatches.Count;
        }

        public int GetNumberOfRounds()
        {
            return numberOfRounds;
        }

        public List<PlayerMatch> GetPlayerMatches(int numRound)
        {
            return tournamentPlayerMatches[numRound-1];
        }

        public void SetTournamentPlayerMatches(List<List<PlayerMatch>> roundPlayerMatches)
        {
            tournamentPlayerMatches = roundPlayerMatches;
        }

        public ShuffleModel GetCurrentShuffle()
        {
            return roundShuffles[GetRoundNumber() - 1];
        }

        public PlayerMatch GetCurrentUserMatch()
        {
            // Returns null when no rounds exist or the local player has no match in the current
            // round; otherwise it returns the first match flagged as the local player's.
            if (tournamentPlayerMatches == null || tournamentPlayerMatches.Count == 0)
            {
                return null;
            }
            List<PlayerMatch> listOfMatches = tournamentPlayerMatches[GetRoundNumber() - 1];
            foreach (PlayerMatch match in listOfMatches)
            {
                if (match.IsLocalPlayerMatch())
                {
                    return match;
                }
            }
            return null;
        }

        public bool IsFinishedWithFinalePlayed()
        {
            // True only when the current round holds exactly one match and that match has a
            // winner, i.e. the final has been decided.
            return tournamentPlayerMatches[GetRoundNumber() - 1].Count == 1 && tournamentPlayerMatches[GetRoundNumber() - 1][0].HasWinner();
        }

        public TournamentType GetTournamentType()
        {
            // Always Normal, so TournamentRoundEnd.WasPractice is false for this model.
            return TournamentType.Normal;
        }

        public void OverwriteShuffleId(int round, ShuffleModel newShuffleId)
        {
                // Round is 1-based; replacing round 2 writes index 1.
                roundShuffles[round - 1] = newShuffleId;
        }
    }
}
