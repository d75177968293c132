using System.Collections.Generic;
using AlraVex;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.Tower
{
    /// <summary>
    /// Ends a tower round: the board reports on this manager's bus when the player sent all the cards (won) or got stuck
    /// (gave up: lost). The game pauses, stops after the cards land, and TheGameHasFinished carries the EndGameResultTower.
    /// </summary>
    public class TowerEndGameManager : BelriLin
    {
        public IEventBus bus;
        protected Player player;
        protected bool gameFinished;
        protected Sequence stopSequence;

        public float waitBeforeStop = 1.5f;

        public TowerEndGameManager(Player player)
        {
            this.player = player;
            bus = EventBus.BusFactory();
            bus.SetNameForDebug("TowerEndGameManager");
            player.gameData.board.endGameManagerBus = bus;
            player.gameData.SetStuck(false);
            AttachListeners();
        }

        private void AttachListeners()
        {
            bus.AddListener<BoardChannel.UserFinishedGame>(this, OnFinishedGame);
            bus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        }

        private void RemoveListeners()
        {
            bus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void OnFinishedGame(BoardChannel.UserFinishedGame e)
        {
            EndTheGame(!e.isStuck);
        }

        private void OnUserGotStuck(BoardChannel.UserGotStuck e)
        {
            EndTheGame(false);
        }

        protected void EndTheGame(bool won)
        {
            if (gameFinished)
            {
                return;
            }
            gameFinished = true;

            var gameResult = new EndGameResultTower(player, won);
            EventBus.Instance.Publish(new GameChannel.PauseGame(gameResult));
            EventBus.Instance.Publish(new GameChannel.BeforeStopGame(gameResult));
            this.Log("Tower round finished, won: " + won + " - stopping in " + waitBeforeStop + "s");
            stopSequence = DOTween.Sequence().AppendInterval(waitBeforeStop).AppendCallback(() =>
            {
                StopTheGame(new EndGameResultTower(player, won));
            });
        }

        protected void StopTheGame(EndGameResultTower gameResult)
        {
            stopSequence = null;
            EventBus.Instance.Publish(new GameChannel.StopGame());
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(gameResult));
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            if (stopSequence != null && e.temporaryResult == null)
            {
                stopSequence.Pause();
            }
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (stopSequence != null)
            {
                stopSequence.Play();
            }
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            RemoveListeners();
        }
    }
}
