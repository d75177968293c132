using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.Tower
{
    /// <summary>
    /// The result of a tower round: the single player wins by sending all cards to the foundations, and loses by giving up
    /// (getting stuck).
    /// </summary>
    public class EndGameResultTower : EndGameResult
    {
        public EndGameResultTower(Player player, bool won)
            : base(new List<Player> { player })
        {
            if (!AllPlayersFinishedLoading())
            {
                result = ResultType.Lost;
            }
            else if (won)
            {
                result = ResultType.Won4K;
            }
            else
            {
                result = ResultType.Lost;
            }
        }
    }
}
