/*
 * Events for game and menu flow, nested in GameChannel, which is a GameEvent. Game-flow events
 * carry either the players and buses for a new game or an end result. Their parameterless
 * constructors leave the result null. Menu events carry at most a redeal flag.
 */
using Jalbelio.Events;
using System.Collections.Generic;
using AlraVex;

public class GameChannel : GameEvent
{
    public string channelName = "GameChannel";

    #region other
    /// <summary>
    /// Derives from SolitaireChannel, not GameChannel, so it has SolitaireChannel's channelName and
    /// is not a GameChannel; its functionName also differs from the class name.
    /// </summary>
    public class BoardReadyAfterInitPlayer : SolitaireChannel
    {
        public SolitaireBoardModel board;
        public string functionName = "BoardReadyPreTest";

        public BoardReadyAfterInitPlayer(SolitaireBoardModel board)
        {
            this.board = board;
        }
    }

    /// <summary>
    /// Same base and payload as the event above.
    /// </summary>
    public class BoardReadyTest : SolitaireChannel
    {
        public SolitaireBoardModel board;
        public string functionName = "BoardReadyTest";

        public BoardReadyTest(SolitaireBoardModel board)
        {
            this.board = board;
        }
    }
    #endregion

    #region Game Flow
    public class StartGame : GameChannel
	{
        public string functionName = "StartGame";

	    /// <summary>
	    /// Players can only be set here, while the two buses are public fields that can be
	    /// reassigned later.
	    /// </summary>
	    public StartGame(List<Player> players, IEventBus boardBus, IEventBus endGameBus)
	    {
	        this.players = players;
            this.boardBus = boardBus;
            this.endGameBus = endGameBus;
	    }

	    public List<Player> players { get; private set; }
        public IEventBus boardBus;
        public IEventBus endGameBus;
	}

    public class BeforeStopGame : GameChannel
    {
        /// <summary>
        /// Leaves gameResult null, so handlers must allow a stop without a result.
        /// </summary>
        public BeforeStopGame()
        {
        }

        public BeforeStopGame(IEndGameResult gameResult)
        {
            this.gameResult = gameResult;
        }

        public IEndGameResult gameResult { get; private set; }
    }

    public class StopGame : GameChannel
    {
        public string functionName = "StopGame";
    }

    public class PauseGame : GameChannel
    {
        public string functionName = "PauseGame";
        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        public IEndGameResult temporaryResult;

        public PauseGame()
        {
        }

        public PauseGame(IEndGameResult result)
        {
            temporaryResult = result;
        }
    }

    public class ResumeGame : GameChannel
    {
        public string functionName = "ResumeGame";
    }

    public class TheGameHasFinished : GameChannel
    {
        /// <summary>
        /// Unlike the stop and pause events, a result is always passed in, though nothing here
        /// rejects null.
        /// </summary>
        public TheGameHasFinished(IEndGameResult result)
        {
            gameResult = result;
        }

        public IEndGameResult gameResult { get; private set; }
    }

    public class RowResizerLaunch : GameChannel
    {
        public RowResizerLaunch()
        {
        }
    }

    public class StartRibbonPlay : GameChannel
    {
        public StartRibbonPlay()
        {
        }
    }

    /// <summary>
    /// Derives straight from GameEvent, so it has no channelName field and is not a GameChannel.
    /// </summary>
    public class GameModalResumed : GameEvent
    {
        public GameModalResumed()
        {
        }
    }
    #endregion

    #region Menu Flow
    public class NewGameSinglePlayerPressed : GameChannel
    {
        /// <summary>
        /// The flag is fixed at construction and read-only afterwards.
        /// </summary>
        public NewGameSinglePlayerPressed(bool isRedeal)
        {
            this.isRedeal = isRedeal;
        }

        public bool isRedeal { get; private set; }
    }

    public class NewLeaderboardPlayPressed : GameChannel
    {
        public NewLeaderboardPlayPressed(bool isRedeal)
        {
            this.isRedeal = isRedeal;
        }

        public bool isRedeal { get; private set; }
    }

    /// <summary>
    /// No payload: the type alone is the signal.
    /// </summary>
    public class NewHighscoreScore : GameChannel{
        public NewHighscoreScore ()
        {
        }
    }

    public class NewHighscoreTime : GameChannel
    {
        public NewHighscoreTime ()
        {
        }
    }

    public class ClickOverlayNewGameContextMenu : GameChannel
    {
        public ClickOverlayNewGameContextMenu ()
        {
        }
    }
	#endregion
}
