/*
 * Test harness for local games, driven entirely by game events. Its public flags decide which
 * overrides run. When a board is ready it can swap in a test tableau dealer for the local player's
 * board. At game start it records the players, can turn off auto-end for the local player and can
 * stop the opponent's auto controller one frame later. At stop it can copy the local score onto
 * the opponent to force a draw, then drops all its listeners. The player fields stay set from
 * start until the game has finished.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
    public class GameTester :MHMonoBehaviour
    {

        /// <summary>
        /// When set, the last non-local player found at game start has its auto controller stopped
        /// one frame after StartGame.
        /// </summary>
        public bool disableAIAtStart = true;
        public bool disableAutoEndAtStart = true;
        public bool alwaysMakeDraw = true;
        /// <summary>
        /// When set, only boards whose player is local get the test tableau dealer.
        /// </summary>
        public bool useTableauDealer = true;

        List<Player> currentGamePlayers;
        /// <summary>
        /// Set from the last local player in the StartGame list. Cleared again when the game has
        /// finished.
        /// </summary>
        Player localPlayer ;
        /// <summary>
        /// The last non-local player in the StartGame list. Later steps act on this one opponent
        /// only.
        /// </summary>
        Player otherRandomPlayer;

        public GameTester () : base () {

        }

        private void Start ()
        {
            base.Start();
            // These listeners are removed in AtStopGame, and Start runs once, so the tester acts
            // on the first game that stops and not after it.
            eventBus.AddListener<GameChannel.StartGame>(this,AtStartGame);
            eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
            eventBus.AddListener<GameChannel.StopGame>(this, AtStopGame);
            eventBus.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyPreTest);
        }

        void AtBoardReadyPreTest (GameChannel.BoardReadyAfterInitPlayer e)
        {
            if (useTableauDealer && e.board.player.isLocalPlayer) {
                this.Log("GameTester", "Override dealer for player " ,e.board.player.ToString());
                // The dealer is replaced on the board itself, so it is in place before anything
                // else uses that board's dealer.
                e.board.dealer = new DeckDealerTestTableau();
            }
        }

        void AtStartGame(GameChannel.StartGame e)
        {
            currentGamePlayers = e.players;
            // The local player is reset for each game. The opponent is not reset here, so it keeps
            // the previous value until a non-local player is seen.
            localPlayer = null;
            foreach(Player p in currentGamePlayers) {
                if (p.isLocalPlayer) {
                    localPlayer = p;

                    if (disableAutoEndAtStart) {
                        this.Log("GameTester", "Disable Auto end for player ", localPlayer.ToString());
                        // This applies only to the local player. Other players keep auto-end.
                        localPlayer.managers.autoEndManager.Disable();
                    }
                }
                else {
                    otherRandomPlayer = p;
                }
            }

            if (disableAIAtStart) {
                // The opponent is passed in as an argument, so the coroutine keeps this player
                // even if the field changes before it resumes.
                StartCoroutine(DisableAI(otherRandomPlayer));
            }

        }

        // the AI's controller starts on this same StartGame, after this listener (it is made with each round): stop it once the event has gone round
        System.Collections.IEnumerator DisableAI(Player otherRandomPlayer)
        {
            yield return null;
            this.Log("GameTester", "Disable Auto controller for player ", otherRandomPlayer.ToString());
            otherRandomPlayer.managers.playerAutoController.Stop();
        }

        void AtStopGame(GameChannel.StopGame e)
        {

            if (alwaysMakeDraw)
            {
                this.Log("GameTester", "Disable override score to make draw for player ", otherRandomPlayer.ToString());
                // Copying the local score onto the opponent makes both totals equal. For example,
                // local 1200 gives the opponent 1200.
                otherRandomPlayer.gameData.SetPlayerScore(localPlayer.gameData.GetPlayerScore());
            }

            eventBus.RemoveAllListeners(this);
            // Both the component's bus and the global bus are cleared, so no handler from this
            // object runs after a stop.
            EventBus.Instance.RemoveAllListeners(this);
        }


        void AtTheGameHasFinished (GameChannel.TheGameHasFinished e)
        {
            currentGamePlayers = null;
            localPlayer = null ;
            otherRandomPlayer = null;
        }
    
    }

}
