/*
 * Holds a two-player match as a pair, plus a winner that stays null until set. Players can be
 * picked by position or by their local-player flag.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;

namespace AlraVex
{
    public class PlayerMatch : MHObject
    {
        private Pair<Player, Player> match;
        private Player winner;

        public PlayerMatch(Player player1, Player player2)
        {
            match = new Pair<Player, Player>(player1, player2);
        }

        public Player GetPlayer1()
        {
            return match.First;
        }

        public Player GetPlayer2()
        {
            return match.Second;
        }

        public int GetPlayerCount()
        {
            return 2;
        }

        /// <summary>
        /// Any index other than 0, such as 1, 2 or -1, returns player 2.
        /// </summary>
        public Player GetPlayer(int index)
        {
            return index == 0 ? GetPlayer1() : GetPlayer2();
        }

        public override string ToString()
        {
            return "(" + GetPlayer1().GetFirstName() + " vs " + GetPlayer2().GetFirstName() + ")";
        }

        public bool IsLocalPlayerMatch()
        {
            return GetPlayer1().isLocalPlayer || GetPlayer2().isLocalPlayer;
        }

        /// <summary>
        /// The winner is not checked against the pair. Passing null makes HasWinner false again.
        /// </summary>
        public void SetWinner(Player player)
        {
            winner = player;
        }

        public Player GetWinner()
        {
            return winner;
        }

        public Player GetLocalPlayer()
        {
            if (IsLocalPlayerMatch())
            {
                // When both players are local, this returns player 1 and GetNonLocalPlayer returns
                // player 2. When neither is local, both return null.
                return GetPlayer1().isLocalPlayer ? GetPlayer1() : GetPlayer2();
            }
            return null;
        }

        public Player GetNonLocalPlayer()
        {
            if (IsLocalPlayerMatch())
            {
                return GetPlayer1().isLocalPlayer ? GetPlayer2() : GetPlayer1();
            }
            return null;
        }

        public bool HasWinner()
        {
            return winner != null;
        }

        public List<Player> GetPlayerList()
        {
            // Builds a new list on each call, so editing it does not change the match.
            var list = new List<Player>(2);
            list.Add(GetPlayer1());
            list.Add(GetPlayer2());
            return list;
        }
    }
}
