using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
    /// <summary>
    /// The result of a versus round between the bottom and the top player, both playing on this device:
    /// the higher score wins (Won4K when the winner sent all the cards), equal scores are a draw.
    /// A forced result (Forfeit when the players quit) has no winner.
    /// </summary>
    public class EndGameResultVersus : EndGameResult
    {
        protected Player bottom;
        protected Player top;
        protected Player winner;

        public EndGameResultVersus(Player bottom, Player top)
            : base(new List<Player> { bottom, top })
        {
            this.bottom = bottom;
            this.top = top;
            EstablishWinner();
        }

        public EndGameResultVersus(Player bottom, Player top, ResultType forcedResult)
            : base(new List<Player> { bottom, top })
        {
            this.bottom = bottom;
            this.top = top;
            winner = null;
            result = forcedResult;
        }

        protected static int ScoreOf(Player player)
        {
            return player != null && player.gameData != null ? player.gameData.GetPlayerScore() : 0;
        }

        protected void EstablishWinner()
        {
            int scoreBottom = ScoreOf(bottom);
            int scoreTop = ScoreOf(top);
            if (scoreBottom == scoreTop)
            {
                winner = null;
                result = ResultType.Draw;
                return;
            }

            winner = scoreBottom > scoreTop ? bottom : top;
            result = winner.gameData != null && winner.gameData.board != null
                && winner.gameData.CardsSent == winner.gameData.board.deckModel.GetItemsCount()
                ? ResultType.Won4K : ResultType.Won;
        }

        /// <summary>
        /// The player who won the round, null for a draw or a forced result.
        /// </summary>
        public Player GetWinner()
        {
            return winner;
        }
    }
}
