/*
 * In debug builds only, this tracks the players of an instant solitaire match against one other
 * player and publishes named debug actions onto the event bus. AtStartGame records the local
 * player and the opponent from the StartGame player list. AtTheGameHasFinished clears both, so
 * each action works on whichever game is running when it is picked. Most actions adjust scores or
 * board state and then publish BeforeStopGame, StopGame and TheGameHasFinished in that order to
 * end the match. The shuffle manager reaches the class through a sticky provider request.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

public class DebugGameInstantSolitaire : MHMonoBehaviour
{
    private Player localPlayer;
    private Player otherPlayer;
    private ShuffleManager shuffleManager;

    private List<Player> currentGamePlayers;

    /// <summary>
    /// The debug check comes first, so in other builds no listener is added and no debug action is
    /// published.
    /// </summary>
    private void Start() {
        if (!Debug.isDebugBuild) {
            return;
        }

        base.Start();

        // This is registered on the shared EventBus instance rather than through eventBus, and it
        // stores whatever ShuffleManager the provider hands over for the shuffle ID actions.
        Jalbelio.Events.EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this,
            ev => shuffleManager = ev.instance);

        AddListeners();
        AddDebug();
    }

    private void AddListeners() {
        eventBus.AddListener<GameChannel.StartGame>(this, AtStartGame);
        eventBus.AddListener<GameChannel.StopGame>(this, AtStopGame);
        eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
    }

    private void AddDebug()
    {
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/End game", function = () =>
            {
                // This ends the match with the same three-event sequence the win, lose and draw
                // actions use. The last event triggers AtTheGameHasFinished here, which nulls the
                // player fields until the next StartGame, while currentGamePlayers keeps the old
                // list.
                eventBus.Publish(new GameChannel.BeforeStopGame());
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false)));
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Win game", function = () =>
            {
                if (otherPlayer != null)
                {
                    // Puts the local score one above the opponent's before ending the match: an
                    // opponent on 120 gives the local player 121.
                    localPlayer.gameData.SetPlayerScore(otherPlayer.gameData.GetPlayerScore() + 1);
                } // If there is no other player, leave the original score.

                eventBus.Publish(new GameChannel.BeforeStopGame());
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false)));
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Win game 4K", function = () =>
            {
                // Publishes a Magic currency quantity update tagged with the Debug source before
                // completing the local board through FillFoundations.
                eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.Magic>(52, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
                localPlayer.managers.autoEndManager.Disable();
                localPlayer.gameData.board.FillFoundations();
                if (localPlayer.managers.autoEndManager != null)
                {
                    localPlayer.managers.autoEndManager.Disable();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Lose game", function = () =>
            {
                if (otherPlayer != null)
                {
                    // Puts the local score one below the opponent's: an opponent on 120 gives the
                    // local player 119.
                    localPlayer.gameData.SetPlayerScore(otherPlayer.gameData.GetPlayerScore() - 1);
                }

                eventBus.Publish(new GameChannel.BeforeStopGame());
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false)));
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Lose game 4K", function = () =>
            {
                if (otherPlayer != null)
                {
                    localPlayer.gameData.SetPlayerScore(otherPlayer.gameData.GetPlayerScore() - 1);
                }

                // Writes the opponent's sent-card counts and bonus straight into its game data
                // before the result is built from currentGamePlayers.
                otherPlayer.gameData.CardsSent = 52;
                otherPlayer.gameData.CardsSentFirst = 52;
                otherPlayer.gameData.KingsBonus = 50;
                eventBus.Publish(new GameChannel.BeforeStopGame());
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false)));
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Draw game", function = () =>
            {
                if (otherPlayer != null)
                {
                    // Copies the opponent's score so both sides are equal: both end on 120.
                    localPlayer.gameData.SetPlayerScore(otherPlayer.gameData.GetPlayerScore());
                }

                eventBus.Publish(new GameChannel.BeforeStopGame());
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false)));
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Stop AI", function = () =>
            {
                if (otherPlayer != null)
                {
                    // Only the opponent's automatic controller is stopped or started; the local
                    // player is untouched.
                    otherPlayer.managers.playerAutoController.Stop();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Start AI", function = () =>
            {
                if (otherPlayer != null)
                {
                    otherPlayer.managers.playerAutoController.Start();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/AI Win game 4K(send cards)", function = () =>
            {
                // Halts the opponent's controller before filling its foundations, so the fill
                // happens with that controller stopped.
                otherPlayer.managers.playerAutoController.Stop();
                otherPlayer.gameData.board.FillFoundations();
            }
        });     
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Enable NewGame Button", function = () =>
            {
                EnableNewGameButton();
            }
        });
      
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Pause game", function = () =>
            {
                eventBus.Publish(new GameChannel.PauseGame());
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Resume game", function = () =>
            {
                eventBus.Publish(new GameChannel.ResumeGame());
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/AI magic chance100%", function = () =>
            {
                // This is a static flag on BaseHintStrategy, so it applies to every hint strategy
                // and stays set until the normal-chance action clears it.
                BaseHintStrategy.testOverrideChangeRandomUseMagic = true;
                Debug.Log("Force AI to ignore chance - use magic when conditions are met.");
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/AI magic chance normal", function = () =>
            {
                BaseHintStrategy.testOverrideChangeRandomUseMagic = false;
                Debug.Log("AI use magic when conditions are met.");
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunctionWithParam
        {
            name = "Shuffle ID/Set forced shuffle ID", 
            functionWithParam = (paramValue) =>
            {
                // The typed text is parsed as an int and stored as the forced shuffle ID. The
                // default field value is -1, which Reset shuffle ID also writes.
                int val = int.Parse(paramValue);
                shuffleManager.forceShuffleId = val;
            }, defaultParamvalue = "-1"
        });
        
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Shuffle ID/Reset shuffle ID", function = () =>
            {
                shuffleManager.forceShuffleId = -1;
            }
        });
        
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Score/+1000", function = () =>
            {
                if (localPlayer.gameData != null)
                {
                    // Reads the score as an int before adding, so the update event carries both
                    // new and old values: a score of 250 gives an event of 1250 and 250.
                    int cashBonus = (int)localPlayer.gameData.GetPlayerScore();
                    localPlayer.gameData.AddPlayerScore(1000);
                    localPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(cashBonus + 1000, cashBonus, localPlayer, null));
                }
            }
        });
        
        eventBus.Publish(new DebugChannel.AddDebugFunction
        {
            name = "Game/Score/+100", function = () =>
            {
                if (localPlayer.gameData != null)
                {
                    // Same pattern as the +1000 action with 100: a score of 40 gives an event of
                    // 140 and 40.
                    int bonus = (int)localPlayer.gameData.GetPlayerScore();
                    localPlayer.gameData.AddPlayerScore(100);
                    localPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(bonus + 100, bonus, localPlayer, null));
                }
            }
        });
    }

    private void AtStartGame(GameChannel.StartGame e)
    {
        // The player list is kept for the EndGameResult built by the end-of-game actions.
        currentGamePlayers = e.players;
        foreach (var player in e.players)
        {
            if (player.isLocalPlayer)
            {
                localPlayer = player;
            }
            else
            {
                // Each non-local player overwrites this field, so with several the last in the
                // list becomes the opponent. localPlayer is not reset first, so a list without a
                // local player keeps the earlier one.
                otherPlayer = player;
            }
        }
    }

    private void AtStopGame(GameChannel.StopGame e)
    {
    }

    private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
    {
        // Both player fields are cleared, so steps guarded by a null check on otherPlayer are
        // skipped between games.
        localPlayer = null;
        otherPlayer = null;
    }

    private void EnableNewGameButton()
    {
        // Asks the local board to enable its new game button through the board's own bus.
        localPlayer.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
    }
}
