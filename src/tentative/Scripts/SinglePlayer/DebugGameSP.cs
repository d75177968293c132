/*
 * Tracks the local player of a single-player game and, in debug builds, publishes named debug
 * actions. These complete the board, reset score bonus flags, reset the board timer, toggle auto
 * end, and open or reset the rate-us prompt. StartGame sets the local player and
 * TheGameHasFinished clears it, so each action acts on the game running when it is picked.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using Jalbelio.Navigation;

namespace Jalbelio.SinglePlayer {
    public class DebugGameSP : global::Jalbelio.Base.MHMonoBehaviour {

        private List<Player> currentGamePlayers;
        private Player localPlayer;

        private void Start() {
            // Listeners are added before the debug check, so player tracking runs in every build
            // even though actions are only published in debug builds.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);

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
                name = "Win game 4K", function = () => { Win4k(); }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Score reset undo", function = () => { ResetUndo(); }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Score reset wrong", function = () => { ResetWrong(); }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Timer reset", function = () => { ResetTimer(); }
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
        }

        private void Win4k()
        {
            // Starts the board timer, turns auto end off, then fills the foundations, so the
            // completion happens with auto end disabled and the timer running.
            localPlayer.gameData.boardTimer.timer.StartCount();
            localPlayer.managers.autoEndManager.Disable();
            localPlayer.gameData.board.FillFoundations();
        }

        /// <summary>
        /// The score manager must be a PlayerScoreSinglePlayer for this cast. The call resets its
        /// undo bonus flag, as ResetWrong does for the wrong-move flag.
        /// </summary>
        private void ResetUndo()
        {
            ((PlayerScoreSinglePlayer) localPlayer.managers.scoreManager).ResetBonusFlagUndo();
        }

        private void ResetWrong()
        {
            ((PlayerScoreSinglePlayer) localPlayer.managers.scoreManager).ResetBonusFlagWrong();
        }

        private void ResetTimer()
        {
            // Restarts the board timer from zero rather than stopping it.
            localPlayer.gameData.boardTimer.timer.RestartFromValue(0);
        }

        public void ToggleAutoEnd()
        {
            if (localPlayer.managers.autoEndManager.isEnabled)
            {
                localPlayer.managers.autoEndManager.Disable();
            }
            else
            {
                localPlayer.managers.autoEndManager.Enable();
            }
        }
        
        private void AtStartGame(GameChannel.StartGame e)
        {
            currentGamePlayers = e.players;
            // Cleared first so a player list without a local player leaves the field null rather
            // than holding the previous game's player. With several local players, the last one
            // wins.
            localPlayer = null;
            foreach (var player in currentGamePlayers)
            {
                if (player.isLocalPlayer)
                {
                    localPlayer = player;
                }
            }
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            // Both fields are cleared at game end and set again by the next StartGame.
            currentGamePlayers = null;
            localPlayer = null;
        }
    }
  
}
