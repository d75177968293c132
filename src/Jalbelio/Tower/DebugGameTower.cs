using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Jalbelio.Base;

namespace Jalbelio.Tower {
    public class DebugGameTower : MHMonoBehaviour {
        private List<Player> currentGamePlayers;
        private Player localPlayer;
        private PlayerStorageTowerBase storage;
        private ShuffleManager shuffleManager;
        public GameObject floorMode;
        public GameObject elevatorMode;

        private void Start()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(
                this, e => { storage = e.instance; });
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<ShuffleManager>>(this,
                ev => shuffleManager = ev.instance);
            if (!Debug.isDebugBuild)
            {
                return;
            }

            base.Start();
            AddDebug();
        }

        protected void AddDebug() {
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Win game", function = () =>
                {
                    localPlayer.gameData.CardsSent = localPlayer.gameData.board.deckModel.GetItemsCount();
                    localPlayer.gameData.board.endGameManagerBus.Publish(
                        new BoardChannel.UserFinishedGame(localPlayer, true, false));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Toggle auto end", function = () => { ToggleAutoEnd(); }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Show auto win", function = () =>
                {
                    localPlayer.gameData.board.myBus.Publish(new BoardChannel.CheckFaceDownCards(false));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reset RateUs", function = () =>
                {
                    RateHelper.SetRateModalShown(false);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Open RateUs", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.RateUsScreen(Manager.ScreenType.Popup), true));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Open Help", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.FTUEScreen(Manager.ScreenType.Popup), true));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Open Nagging", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.NaggingScreen(Manager.ScreenType.Popup), true));
                }
            }); 
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Leaderboard/Show last ldb result", function = () =>
                {
                    GameObject p = GameObject.Find("MHNavManager");
                    if (p != null) {
                        GameTower game = p.GetComponentInChildren<GameTower>();
                        if (game != null) {
                            game.AttachLeaderboardLastResult(true);
                        }
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunctionWithParam
            {
                name = "Shuffle ID/Set forced shuffle ID", 
                functionWithParam = (paramValue) =>
                {
                    int val = int.Parse(paramValue);
                    shuffleManager.forceShuffleId = val;
                }, defaultParamvalue = "-1"
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Scene: Floor generator", function = () =>
                {
                    SceneManager.LoadScene("floor_generator");
                }
            });
#if PROTOTYPE
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Rebuild towers", function = () =>
                {
                    FindObjectOfType<TowerDebugTowerBig>().LayoutsAll();
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Rebuild items", function = () =>
                {
                    FindObjectOfType<TowerDebugTowerBig>().CollectionAll();
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Rebuild colors", function = () =>
                {
                    FindObjectOfType<TowerDebugTowerBig>().ColorsAll();
                }
            });
#endif
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Mode: elevator", function = () =>
                {
                    floorMode.SetActive(false);
                    elevatorMode.SetActive(true);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Mode: floors", function = () =>
                {
                    floorMode.SetActive(true);
                    elevatorMode.SetActive(false);                    
                }
            });
#if PROTOTYPE
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Floor G/Screenshot", function = () =>
                {
                    TowerDebugTowerBig.ScreenIt();
                }
            });
#endif
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +10", function = () =>
                {
                    IncreaseScore(10);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +50", function = () =>
                {
                    IncreaseScore(50);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +100", function = () =>
                {
                    IncreaseScore(100);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +500", function = () =>
                {
                    IncreaseScore(500);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +1000", function = () =>
                {
                    IncreaseScore(1000);
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Scores/Score +5000", function = () =>
                {
                    IncreaseScore(5000);
                }
            });
        }

        private void IncreaseScore(int amount) {
            int last = storage.ScoreCurrentMemory;
            storage.ScoreCurrentMemory += amount;
            localPlayer.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(
                storage.ScoreCurrentMemory, last, localPlayer, null));
        }

        private void Win4k() {
            localPlayer.managers.autoEndManager.Disable();
            localPlayer.gameData.board.FillFoundations();
        }

        public void ToggleAutoEnd() {
            if (localPlayer.managers.autoEndManager.isEnabled)
            {
                localPlayer.managers.autoEndManager.Disable();
            }
            else
            {
                localPlayer.managers.autoEndManager.Enable();
            }
        }
        
        private void AtStartGame(GameChannel.StartGame e) {
            currentGamePlayers = e.players;
            localPlayer = null;
            
            foreach (var player in currentGamePlayers) {
                if (player.isLocalPlayer) {
                    localPlayer = player;
                }
            }
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            currentGamePlayers = null;
            localPlayer = null;
        }
    }   
}
