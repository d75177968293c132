/*
 * Runs the rounds of a two-player versus match, one board for each player, both dealt the same
 * shuffle. StartRound deals and builds a round; the ready signal from the start ribbon starts it,
 * and the game-finished event ends it. Between these points the roundStarted, roundRunning and
 * starting flags gate the handlers. After a finished round that was not a forfeit, NextRoundIfAny
 * destroys the old boards and deals again, until the tournament has its winner. The score events
 * of both boards are merged into one relative score that is sent back to each board.
 */
using System.Collections;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using UnityEngine;

namespace Jalbelio.VersusSolitaire
{
    /// <summary>
    /// The versus game (on the versus GameModal): two players on one device, the bottom and the top board, dealt the
    /// same shuffle. Each round: both boards are built, the start ribbon opens, and when both players are ready the round
    /// starts (GameVersusChannel.StartGame); VersusEndGameManager ends it. While the local tournament has no winner the
    /// next round is dealt on the same screen; GameVersusNode leaves once it has one.
    /// Published as the sticky GameVersus.
    /// </summary>
    public class GameVersus : MHMonoBehaviour, IGameRecycler
    {
        public int movingPileCount = 12;
        /// <summary>
        /// Pause between a counted round and the next deal. With the default of 2, the next boards
        /// are built about 2 seconds after the round ends.
        /// </summary>
        public float secondsBeforeNextRound = 2f;

        public GameObject bottomBoardParent;
        public GameObject topBoardParent;

        /// <summary>
        /// Every board object this class created. ReleaseBoards destroys them, and IGameRecycler
        /// hands them out through GetGOToRelease.
        /// </summary>
        [HideInInspector]
        public List<GameObject> goToRelease = new List<GameObject>();

        public SolitaireBoardVersusVM userBottomBoardVM { get; private set; }
        public SolitaireBoardVersusVM userTopBoardVM { get; private set; }

        protected VersusTournamentManager tournamentManager;
        protected VersusEndGameManager endGameManager;
        protected List<Player> players;
        /// <summary>
        /// roundStarted and roundRunning are both false during dealing, both true once the players
        /// are ready, and roundRunning drops to false when the round finishes.
        /// </summary>
        protected bool roundStarted;
        protected bool roundRunning;
        /// <summary>
        /// True while StartRound is dealing. It blocks a second deal and any ready signal that
        /// arrives before the boards exist.
        /// </summary>
        protected bool starting;

        void Start()
        {
            base.Start();

            // StartRound reads this field before its first yield, so the tournament manager must
            // already be delivered by the time Start reaches the deal. Otherwise the round is not
            // dealt.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournamentManager = e.instance as VersusTournamentManager);
            EventBus.Instance.AddListener<GameVersusChannel.PlayersReady>(this, AtPlayersReady);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<GameVersus>(this));

            if (!starting)
            {
                StartCoroutine(StartRound());
            }
        }

        void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
            RemoveScoreListeners();
            // Withdraws this instance as the sticky GameVersus provider, so later requests do not
            // receive the destroyed object.
            EventBus.Instance.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<GameVersus>));
        }

        protected IEnumerator StartRound()
        {
            starting = true;
            roundStarted = false;
            roundRunning = false;

            if (tournamentManager == null)
            {
                Debug.LogError("GameVersus started without a VersusTournamentManager");
                yield break;
            }

            // A missing tournament, or one that already played its finale, is replaced with a new
            // tournament before dealing.
            if (tournamentManager.GetTournamentModel() == null || tournamentManager.GetTournamentModel().IsFinishedWithFinalePlayed())
            {
                tournamentManager.StartNewTournament();
            }

            var tournament = tournamentManager.GetTournamentModel();
            players = new List<Player>(tournament.players);
            // The first player takes the bottom board and the second the top board. The tournament
            // must hold at least two players.
            Player bottom = players[0];
            Player top = players[1];

            foreach (var player in players)
            {
                // Each board is built from the tournament's current shuffle, so both players get
                // the same deal.
                player.gameData.board = new SolitaireBoardModel(tournament.GetCurrentShuffle().GetValue(), player, null, new CardRulesKlondike(true), movingPileCount);
                player.gameData.board.canDrag = true;
                player.gameData.board.moveWithAnimations = true;
                player.gameData.board.shouldHandleNewGameButton = true;
            }

            // One BonusManager is shared by both scores, so only one player can earn the
            // sent-first point for each card.
            var bonusManager = new BonusManager();
            bonusManager.Init(players);
            foreach (var player in players)
            {
                player.managers.scoreManager = new PlayerScore(player, bonusManager);
                // Reset clears the score parts of the previous round. A score update event is
                // published only if the total changed.
                player.managers.scoreManager.Reset();
            }

            endGameManager = new VersusEndGameManager(players);

            yield return null;

            userBottomBoardVM = CreateBoard(bottom, true);
            userTopBoardVM = CreateBoard(top, false);

            // The boards initialise one after the other: the top board starts only after the
            // bottom board's Init has finished.
            yield return StartCoroutine(userBottomBoardVM.Init(true));
            yield return StartCoroutine(userTopBoardVM.Init(false));

            AddScoreListeners();
            // Sends the starting comparison (both scores are zero after Reset) before any move is
            // made.
            PublishRelativeScore();

            starting = false;
            // The ribbon opens only after starting is cleared, so its PlayersReady signal is
            // accepted.
            EventBus.Instance.Publish(new NavigationChannel.Open(new VersusNavigationChannel.PreGameRibbonScreen(Manager.ScreenType.Modal)));
        }

        protected SolitaireBoardVersusVM CreateBoard(Player player, bool isBottom)
        {
            GameObject boardGO = Instantiate(ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", isBottom ? "SolitaireBoardVersusBottom" : "SolitaireBoardVersusTop")));
            boardGO.name = isBottom ? "SolitaireBoardBottom" : "SolitaireBoardTop";
            GameObject parent = isBottom ? bottomBoardParent : topBoardParent;
            boardGO.transform.SetParent(parent != null ? parent.transform : transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(boardGO, false);
            goToRelease.Add(boardGO);

            var vm = boardGO.GetComponent<SolitaireBoardVersusVM>();
            vm.tournamentModel = tournamentManager.GetTournamentModel();
            vm.AttachModel(player.gameData.board, null);
            return vm;
        }

        protected void AtPlayersReady(GameVersusChannel.PlayersReady e)
        {
            // Only the start ribbon's signal counts, and only once per round. Signals that arrive
            // while dealing, or before any players exist, are ignored.
            if (!e.isStartRibbon || roundStarted || starting || players == null)
            {
                return;
            }
            roundStarted = true;
            roundRunning = true;
            EventBus.Instance.Publish(new GameVersusChannel.StartGame(players[0], players[1]));
        }

        #region Score

        protected void AddScoreListeners()
        {
            foreach (var player in players)
            {
                player.gameData.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);
            }
        }

        protected void RemoveScoreListeners()
        {
            // Can be called before any round was dealt, for example from OnDestroy.
            if (players == null)
            {
                return;
            }
            foreach (var player in players)
            {
                if (player.gameData != null && player.gameData.board != null)
                {
                    player.gameData.board.myBus.RemoveAllListeners(this);
                }
            }
        }

        protected void AtScoreUpdate(BoardChannel.ScoreUpdateEvent e)
        {
            PublishRelativeScore();
        }

        /// <summary>
        /// Tells both boards how the two scores compare (the score bars).
        /// </summary>
        protected void PublishRelativeScore()
        {
            if (players == null || players.Count < 2)
            {
                return;
            }
            // A single event holds both players and their current totals, and the same instance
            // goes to both boards.
            var relative = new GameVersusChannel.RelativeScore(players[0], players[0].gameData.GetPlayerScore(), players[1], players[1].gameData.GetPlayerScore());
            foreach (var player in players)
            {
                player.gameData.board.myBus.Publish(relative);
            }
        }

        #endregion

        protected void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            // A finish event that arrives outside a round, such as a repeated one, changes
            // nothing.
            if (!roundRunning && !roundStarted)
            {
                return;
            }
            roundRunning = false;
            // Score changes stop being forwarded once the round is over.
            RemoveScoreListeners();

            // A forfeit or a missing result does not lead to another round.
            if (e.gameResult == null || e.gameResult.GetResult() == ResultType.Forfeit)
            {
                return;
            }
            StartCoroutine(NextRoundIfAny());
        }

        /// <summary>
        /// After the round's result is counted: deal the next round unless the tournament has its winner.
        /// </summary>
        protected IEnumerator NextRoundIfAny()
        {
            yield return new WaitForSeconds(secondsBeforeNextRound);

            if (tournamentManager == null || tournamentManager.GetTournamentModel() == null
                || tournamentManager.GetTournamentModel().IsFinishedWithFinalePlayed())
            {
                yield break;
            }

            // The old boards are destroyed, and one frame passes before the new ones are built, so
            // both pairs never exist at once.
            ReleaseBoards();
            yield return null;
            StartCoroutine(StartRound());
        }

        protected void ReleaseBoards()
        {
            foreach (var go in goToRelease)
            {
                if (go != null)
                {
                    Destroy(go);
                }
            }
            goToRelease.Clear();
            userBottomBoardVM = null;
            userTopBoardVM = null;
        }

        public List<GameObject> GetGOToRelease()
        {
            return goToRelease;
        }

        /// <summary>
        /// Empties the list without destroying anything, so ReleaseBoards no longer touches those
        /// objects.
        /// </summary>
        public void ClearGOToReleaseList()
        {
            goToRelease.Clear();
        }
    }
}
