using System;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
    /// <summary>
    /// What SinglePlayerEndGameManager and TowerEndGameManager share: the board reports on this manager's bus when the
    /// player sent all the cards or got stuck; the game pauses, stops after waitBeforeStop once the last cards landed, and
    /// TheGameHasFinished carries the result. The subclass says how a report ends the game and which result it makes.
    /// </summary>
    public abstract class SoloEndGameManager : MHObject
    {
        public IEventBus bus;
        protected Player player;
        protected bool gameFinished;
        protected Sequence stopSequence;

        /// <summary>
        /// Seconds between the pause and the stop.
        /// </summary>
        public float waitBeforeStop = 1.5f;

        protected SoloEndGameManager(Player player, string busName)
        {
            this.player = player;
            bus = EventBus.BusFactory();
            bus.SetNameForDebug(busName);
            // The board sends UserFinishedGame and UserGotStuck on this bus.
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

        protected abstract void OnFinishedGame(BoardChannel.UserFinishedGame e);

        protected abstract void OnUserGotStuck(BoardChannel.UserGotStuck e);

        /// <summary>
        /// Ends the game once: newResult makes the result now and again when the game stops (the cards still flying home
        /// have landed by then); finishedMessage says, for the log, how the game ended.
        /// </summary>
        protected void EndTheGame(Func<IEndGameResult> newResult, Func<IEndGameResult, string> finishedMessage)
        {
            if (gameFinished)
            {
                return;
            }
            // Set before publishing, so a report raised by a PauseGame handler returns early.
            gameFinished = true;

            var gameResult = newResult();
            EventBus.Instance.Publish(new GameChannel.PauseGame(gameResult));
            EventBus.Instance.Publish(new GameChannel.BeforeStopGame(gameResult));
            this.Log(finishedMessage(gameResult) + " - stopping in " + waitBeforeStop + "s");
            stopSequence = DOTween.Sequence().AppendInterval(waitBeforeStop).AppendCallback(() =>
            {
                StopTheGame(newResult());
            });
        }

        protected void StopTheGame(IEndGameResult gameResult)
        {
            // Cleared so that later PauseGame and ResumeGame events leave the finished sequence
            // alone.
            stopSequence = null;
            EventBus.Instance.Publish(new GameChannel.StopGame());
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(gameResult));
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            // The end-game pause carries a result and must not hold the stop; only a pause without
            // a result holds it.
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
            // StopTheGame publishes this event, so the manager stops listening after its own stop.
            RemoveListeners();
        }
    }
}
