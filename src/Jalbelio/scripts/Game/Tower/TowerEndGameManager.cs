using AlraVex;

namespace Jalbelio.Tower
{
    /// <summary>
    /// Ends a tower round: the board reports on this manager's bus when the player sent all the cards (won) or got stuck
    /// (gave up: lost). The game pauses, stops after the cards land, and TheGameHasFinished carries the EndGameResultTower.
    /// The shared flow is in SoloEndGameManager.
    /// </summary>
    public class TowerEndGameManager : SoloEndGameManager
    {
        public TowerEndGameManager(Player player) : base(player, "TowerEndGameManager")
        {
        }

        protected override void OnFinishedGame(BoardChannel.UserFinishedGame e)
        {
            EndTheGame(!e.isStuck);
        }

        protected override void OnUserGotStuck(BoardChannel.UserGotStuck e)
        {
            EndTheGame(false);
        }

        protected void EndTheGame(bool won)
        {
            EndTheGame(() => new EndGameResultTower(player, won), gameResult => "Tower round finished, won: " + won);
        }
    }
}
