/*
 * Provides a debug console for versus games. Start shows it only in debug builds or when
 * EnableConsoleInRelease is set; otherwise the object deactivates before any listener is added.
 * The tournament manager arrives through a provider event. Each StartGame registers a set of named
 * debug functions, most of them closing over that game's two players, and TheGameHasFinished
 * removes them by the same names. Results fills both players with fixed numbers and drives a fake
 * end of game through the post-game ribbon screen.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.NavigationChannel;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.VersusSolitaire
{
    public class DebugConsoleVersus : MHMonoBehaviour
    {
        /// <summary>
        /// Filled on StartGame and read only by the "simultaneous new game" function.
        /// </summary>
        List<Player> currentGamePlayers;

        public Transform debugConsolePrefab;
        public bool EnableConsoleInEditor = true;
        public bool EnableConsoleInRelease = false;

        public bool AndroidJNIHelperDebug;

        protected VersusTournamentManager tournament;

        void Start()
        {
            // Set before the visibility check, so it applies even when the console stays hidden.
            AndroidJNIHelper.debug = AndroidJNIHelperDebug;

            base.Start();
            bool showConsole = true;

            // showConsole starts true and is ANDed with the build check, so only debug builds or
            // the release flag keep it true.
            showConsole &= (Debug.isDebugBuild || EnableConsoleInRelease);
            if (showConsole)
            {
                Transform instantiatedPrefab = (Transform)Instantiate(debugConsolePrefab, Vector3.zero, Quaternion.identity);
                instantiatedPrefab.SetParent(transform);
            }
            else
            {
                // Deactivating here and returning means no listeners are added, so no debug
                // functions are ever registered.
                gameObject.SetActive(false);
                return;
            }

            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, ev =>
            {
                // The cast gives null when the provided manager is not a VersusTournamentManager;
                // the powerups function checks for that and throws.
                tournament = ev.instance as VersusTournamentManager;
            });

            eventBus.AddListener<GameVersusChannel.StartGame>(this, AtStartGameVersus);
            eventBus.AddListener<GameChannel.StopGame>(this, AtStopGame);
            eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        }

        /// <summary>
        /// Starts a new tournament and writes score, cards sent and cards sent first onto both
        /// players. With the defaults both sides get 66, 18 and 9. Each player also gets a fresh
        /// board.
        /// </summary>
        private void Results(int scoreBottom = 66, int cardsBottom = 18, int firstBottom = 9, int scoreTop = 66, int cardsTop = 18, int firstTop = 9)
        {
            tournament.StartNewTournament();

            // Index 0 is treated as the bottom player and index 1 as the top, here and in the
            // "Wins +1 Bottom" function.
            var bottom = tournament.GetTournamentModel().players[0];
            bottom.gameData.SetPlayerScore(scoreBottom);
            bottom.gameData.CardsSent = cardsBottom;
            bottom.gameData.CardsSentFirst = firstBottom;

            bottom.gameData.board = new SolitaireBoardModel(1, bottom);

            var top = tournament.GetTournamentModel().players[1];
            top.gameData.SetPlayerScore(scoreTop);
            top.gameData.CardsSent = cardsTop;
            top.gameData.CardsSentFirst = firstTop;

            top.gameData.board = new SolitaireBoardModel(1, top);

            var ribbonsBottoms = FindObjectsOfType<LocalTournamentsBoardScore>();
            // Up to two ribbon score views are initialised, one for each player, in the order
            // FindObjectsOfType returns them.
            if (ribbonsBottoms.Length > 0)
            {
                ribbonsBottoms[0].Init(bottom);
            }

            if (ribbonsBottoms.Length > 1)
            {
                ribbonsBottoms[1].Init(top);
            }

            eventBus.Publish(new NavigationChannel.Open(new VersusNavigationChannel.PostGameRibbonScreen()));
            // This also reaches AtTheGameHasFinished below, so the debug functions are removed.
            eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResultVersus(bottom, top)));
        }

        void AtStartGameVersus(GameVersusChannel.StartGame e)
        {
            currentGamePlayers = new List<Player>(2);
            currentGamePlayers.Add(e.user_bottom);
            currentGamePlayers.Add(e.user_top);

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Rotate Top Board",
                function = () =>
                {
                    GameObject gObj = GameObject.Find("user_top");

                    if (gObj != null)
                    {
                        RectTransform banner = gObj.transform.parent.GetComponent<RectTransform>();
                        Logger.Info(banner.anchorMax.ToString());

                        // An anchorMax of (1,1) means the banner is pinned to the top. It is then
                        // moved to mid-height and turned 180 degrees; any other value pins it back
                        // to the top, unrotated.
                        if (banner.anchorMax == new Vector2(1, 1)) // Turn User Around.
                        {
                            banner.anchorMin = new Vector2(0, 0.5f);
                            banner.anchorMax = new Vector2(1, 0.5f);
                            banner.localEulerAngles = new Vector3(0, 0, 180);
                        }
                        else // Turn User Towards.
                        {
                            banner.anchorMin = new Vector2(0, 1);
                            banner.anchorMax = new Vector2(1, 1);
                            banner.localEulerAngles = Vector3.zero;
                        }
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "EnableNewGameButton",
                function = () =>
                {
                    List<Player> players = new List<Player> ();
                    players.Add(e.user_bottom);
                    players.Add(e.user_top);
                    foreach (Player player in players)
                    {
                        // Each board has its own bus, so the event is sent to each player's board
                        // separately.
                        player.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Powerups +20",
                function = () =>
                {
                    if (tournament == null)
                    {
                        throw new UnityException("tournamentModel is null");
                    }

                    foreach (var player in tournament.versusTournament.players)
                    {
                        // Magic and undo get an original quantity of 20, then Reset is called on
                        // each, for every tournament player. Then the magic-enabled state goes out
                        // on that player's board bus.
                        tournament.versusTournament.GetMagicFor(player).OverwriteOriginalQuantity(20);
                        tournament.versusTournament.GetMagicFor(player).Reset();
                        tournament.versusTournament.GetUndoFor(player).OverwriteOriginalQuantity(20);
                        tournament.versusTournament.GetUndoFor(player).Reset();

                        player.gameData.board.myBus.Publish(new BoardChannel.MagicStateEvent(MagicPowerUp.MagicState.Enabled));
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "simultaneous new game",
                function = () =>
                {
                    foreach (Player player in currentGamePlayers)
                    {
                        // Marks both players of the current game as stuck at once.
                        player.gameData.SetStuck(stuck: true);
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Win game 4K",
                function = () =>
                {
                    // Auto-end is disabled around filling the bottom player's foundations.
                    e.user_bottom.managers.autoEndManager.Disable();
                    e.user_bottom.gameData.board.FillFoundations();
                    if (e.user_bottom.managers.autoEndManager != null)
                    {
                        e.user_bottom.managers.autoEndManager.Disable();
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Top +200 score",
                function = () =>
                {
                    e.user_top.gameData.AddPlayerScore(200);
                    // The event gets the new score and the score minus 200 as its previous value.
                    // Example: 150 becomes 350, so the event carries 350 and 150.
                    e.user_top.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(e.user_top.gameData.GetPlayerScore(), e.user_top.gameData.GetPlayerScore() - 200, e.user_top, null));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "End game",
                function = () =>
                {
                    // Unlike "simultaneous new game", this reaches the players through the
                    // tournament model, not through the StartGame event.
                    tournament.versusTournament.players[0].gameData.SetStuck(true);
                    tournament.versusTournament.players[1].gameData.SetStuck(true);
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Wins +1 Bottom",
                function = () =>
                {
                    // Bottom gets 96 against top's 66, with equal card counts. The result goes
                    // straight to RoundEnded, with no screen opened and no finished event.
                    int scoreBottom = 96;
                    int cardsBottom = 18;
                    int firstBottom = 9;
                    int scoreTop = 66;
                    int cardsTop = 18;
                    int firstTop = 9;

                    var bottom = tournament.GetTournamentModel().players[0];
                    bottom.gameData.SetPlayerScore(scoreBottom);
                    bottom.gameData.CardsSent = cardsBottom;
                    bottom.gameData.CardsSentFirst = firstBottom;

                    var top = tournament.GetTournamentModel().players[1];
                    top.gameData.SetPlayerScore(scoreTop);
                    top.gameData.CardsSent = cardsTop;
                    top.gameData.CardsSentFirst = firstTop;

                    tournament.versusTournament.RoundEnded(new EndGameResultVersus(bottom, top));
                }
            });
        }

        void AtStopGame(GameChannel.StopGame e)
        {

        }

        void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            // Each name here must match a name added in AtStartGameVersus exactly; a function
            // whose name is not removed stays in the console.
            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "Rotate Top Board"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "EnableNewGameButton"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "Powerups +20"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "simultaneous new game"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "Win game 4K"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "Top +200 score"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "End game"
            });

            eventBus.Publish(new RemoveDebugFunction()
            {
                name = "Wins +1 Bottom"
            });
        }
    }
}
