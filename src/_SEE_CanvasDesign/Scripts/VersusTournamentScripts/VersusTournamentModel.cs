/*
 * Holds the state of one two-player versus tournament: the players, their win counts, their magic
 * and undo allowances, the number of finished rounds and the current deal. Init draws a random
 * shuffle, creates both players with their counters and stores the win goal. Each RoundEnded
 * counts the round, credits a non-draw winner and draws the next shuffle. The tournament is over
 * once either player reaches maxWins; with maxWins of 0 or less it never ends.
 */
using System;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.VersusSolitaire
{
    public class VersusTournamentModel : MHObject, AlraVex.ITournament
    {

        // data
        protected Dictionary<Player, LimitedUsageModel> magic = new Dictionary<Player, LimitedUsageModel>(2);
        protected Dictionary<Player, LimitedUsageModel> undo = new Dictionary<Player, LimitedUsageModel>(2);
        protected Dictionary<Player, int> wins { get; private set; }
        protected ShuffleModel shuffleModel;
        protected int finishedRounds;
        /// <summary>
        /// -1 by default, which HasLimitedRounds treats as no round limit.
        /// </summary>
        protected int maxWins = -1;

        public List<Player> players { get; private set; }

        public Player lastMatchWinner { get; private set; }

        public bool isGameRunning = false;

        protected ShuffleManager shuffleManager;

        /// <summary>
        /// Percent ranges matched against a 0 to 99 roll by
        /// ShuffleManager.GetShuffleTypeForRandomWithChance; array keys compare by reference, so
        /// the table can only be iterated, not looked up by value.
        /// </summary>
        private Dictionary<int[], ShuffleModel.ShuffleType> shuffleIdTypeIntervals = new Dictionary<int[], ShuffleModel.ShuffleType>
            {
                { new int[] { 0, 24 }, ShuffleModel.ShuffleType.FourK },
                { new int[] { 24, 67 }, ShuffleModel.ShuffleType.EasyNo4K },
                { new int[] { 67, 100 }, ShuffleModel.ShuffleType.HardNo4K },
            };


        public void Init(ShuffleManager shuffleManager, UserManager userManager, int maxWins = -1)
        {
            this.shuffleManager = shuffleManager;
            // The first deal is drawn before the players exist; it needs only shuffleManager.
            shuffleModel = GetRandomShuffleModel();

            SetPlayers(userManager);
            this.maxWins = maxWins;
        }



        protected void SetPlayers(UserManager userManager)
        {
            players = new List<Player>(GetNumberOfPlayers());
            wins = new Dictionary<Player, int>(GetNumberOfPlayers());
            
            // The variable named topPlayer holds the app's user player, named "P1 (bottom)",
            // stored at index 0, with "bottom_user_*" counters.
            Player topPlayer = userManager.userPlayer;
            topPlayer.SetFirstName("P1 (bottom)");
            // Init is called only on the user player, not on the newly created second player.
            topPlayer.Init();
            players.Add(topPlayer);
            wins[topPlayer] = 0;

            magic[topPlayer] = new LimitedUsageModel(MHObject.GetMHModule<VersusTournamentMHModule>().magic_tournament.AsInt, "bottom_user_magic");
            undo[topPlayer] = new LimitedUsageModel(MHObject.GetMHModule<VersusTournamentMHModule>().undo_tournament.AsInt, "bottom_user_undo");

            // The second player is created here, flagged isLocalPlayer, stored at index 1 and
            // given "top_user_*" counters.
            Player bottomPlayer = new Player();
            bottomPlayer.SetFirstName("P2 (top)");
            bottomPlayer.isLocalPlayer = true;
            players.Add(bottomPlayer);
            wins[bottomPlayer] = 0;

            magic[bottomPlayer] = new LimitedUsageModel(MHObject.GetMHModule<VersusTournamentMHModule>().magic_tournament.AsInt, "top_user_magic");
            undo[bottomPlayer] = new LimitedUsageModel(MHObject.GetMHModule<VersusTournamentMHModule>().undo_tournament.AsInt, "top_user_undo");
        }

        public ShuffleModel GetCurrentShuffle()
        {
            return shuffleModel;
        }

        private ShuffleModel GetRandomShuffleModel()
        {
            // The int overload excludes the upper bound, so the roll is 0 to 99.
            int randomPercent = UnityEngine.Random.Range(0, 100);
            ShuffleModel.ShuffleType shuffleType = shuffleManager.GetShuffleTypeForRandomWithChance(shuffleIdTypeIntervals, randomPercent);
            int shuffleId = shuffleManager.GetRandomShuffleIdOfType(shuffleType, 0);

            ShuffleModel newModel = new ShuffleModel(shuffleId, shuffleType);
        
            return newModel;
        }

        public int GetNumberOfPlayers()
        {
            // always is 2 -> for now
            return 2;
        }

        public void RoundEnded(EndGameResultVersus result)
        {
            finishedRounds++;
            // Reset first, so a draw or a result without a winner leaves it null.
            lastMatchWinner = null;

            if (result.GetResult() != ResultType.Draw && result.GetWinner() != null)
            {
                // The winner must be one of the two registered players, or the dictionary throws
                // KeyNotFoundException.
                wins[result.GetWinner()]++;
                lastMatchWinner = result.GetWinner();
            }

            shuffleModel = GetRandomShuffleModel();
        }

        public int GetRoundNumber()
        {
            // One-based: after 2 finished rounds this returns 3.
            return finishedRounds + 1;
        }

        public int GetNumberOfRounds()
        {
            throw new UnityException("Not implemented!");
        }

        public int GetFinishedDrawRoundsCount()
        {
            // Draws are inferred, e.g. 5 finished rounds with 2 and 1 wins gives 2; a non-draw
            // round with no winner also counts here.
            return finishedRounds - GetSumAllWins();
        }

        public int GetSumAllWins()
        {
            int allWins = 0;
            foreach (Player p in players)
            {
                allWins += wins[p];
            }

            return allWins;
        }


        /// <summary>
        /// Highest win count of any player, 0 before any win.
        /// </summary>
        public int GetTopWins()
        {
            int topWins = 0;
            foreach (Player p in players)
            {
                topWins = Mathf.Max(topWins, wins[p]);
            }

            return topWins;
        }

        /// <summary>
        /// The comparison is strict, so a tie keeps the earlier player; at 2 wins each players[0]
        /// is returned.
        /// </summary>
        public Player GetTopPlayer()
        {
            Player topPlayer = players[0];
            foreach (Player p in players)
            {
                if (wins[p] > wins[topPlayer])
                {
                    topPlayer = p;
                }
            }
            return topPlayer;
        }

        public bool IsFinishedWithFinalePlayed()
        {
            return !HasRoundsLeftToPlay();
        }

        public TournamentType GetTournamentType()
        {
            return TournamentType.Versus;
        }

        public bool HasLimitedRounds()
        {
            return maxWins > 0;
        }

        public bool HasRoundsLeftToPlay()
        {
            // With maxWins 3, wins of 2 and 2 give true and 3 and 1 give false; with no limit it
            // is always true.
            return (!HasLimitedRounds() || (HasLimitedRounds() && GetTopWins() < maxWins));
        }

        public int? GetGoalWins()
        {
            if (HasLimitedRounds())
            {
                return maxWins;
            }

            return null;
        }

        public int GetWinsFor(Player player)
        {
            return wins[player];
        }

        /// <summary>
        /// Null while rounds remain, so a tournament without a limit never has a winner.
        /// </summary>
        public Player GetTournamentWinner()
        {
            if (IsFinishedWithFinalePlayed())
            {
                return GetTopPlayer();
            }

            return null;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a player not created by SetPlayers; GetUndoFor behaves
        /// the same.
        /// </summary>
        public LimitedUsageModel GetMagicFor(Player who)
        {
            return magic[who];
        }

        public LimitedUsageModel GetUndoFor(Player who)
        {
            return undo[who];
        }
    }
}
