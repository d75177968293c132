/*
 * Extends the user board magic manager for single player. It adds two listeners: one re-checks the
 * magic button state when a game starts, and one publishes a disabled magic state on the board's
 * own bus when auto-win fires.
 */
using Jalbelio.Events;

namespace AlraVex
{
    /**
 * Magic manager for singleplayer
 */
    public class SinglePlayerBoardMagicManager : UserBoardMagicManager
    {
        public SinglePlayerBoardMagicManager() : base() { }

        public override void AttachListeners()
        {
            // The base registration comes first so the inherited listeners stay in place alongside
            // the two added here.
            base.AttachListeners();
            board.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            // StartGame comes over the global bus, while AutoWin is scoped to this board's bus.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }

        protected void AtStartGame(GameChannel.StartGame e)
        {
            CheckMagicButtonState();
        }

        protected void AtAutoWin(BoardChannel.AutoWin e)
        {
            board.myBus.Publish<BoardChannel.MagicStateEvent>(new BoardChannel.MagicStateEvent(MagicPowerUp.MagicState.Disabled));
        }
    }
}
