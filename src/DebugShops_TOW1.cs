/*
 * In debug builds, adds "Shops/" entries to the debug menu that open the default or new-game shop,
 * or inject fake split-test data for two package test variants. AtGameStart and AtGameEnd track
 * the current game's players. OpenNarrowLossshop uses them to stage a one-point loss and press the
 * new-game button.
 */
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Navigation;
using Jalbelio.SplitTests;
using AlraVex;
using System.Collections.Generic;
using UnityEngine;
using static Jalbelio.Events.ModalChannel;
using SimpleJSON;
using DG.Tweening;
using UnityEngine.EventSystems;
using static Jalbelio.SplitTests.SplitTestChannel;

public class DebugShops_TOW1 : MHMonoBehaviour
{
    private List<Player> currentGamePlayers = null;
    private Player localPlayer = null;
    private Player otherRandomPlayer = null;

    private void Start()
    {
        // The check comes before base.Start, so in non-debug builds no base start-up, listener or
        // menu entry runs.
        if (!Debug.isDebugBuild)
            return;

        base.Start();
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtGameEnd);

        AddDebug();
    }

    protected void AddDebug()
    {
        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Open shop", function = () =>
                {
                    // Both shop entries open a modal screen and pass the ShopType for that shop.
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.defaultShop));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Open new game shop", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.NewGameShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.newGameShop));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction
            {
                name = "Shops/ABTest/TOW1 test1 v1",
                function = () =>
                {
                    // Builds a fake split-test server response with status 200 and one test, slug
                    // "split_test_packages", version 0, one ref. Its results set packages_group to
                    // "tow1_test1_v1" and packages_trackings_suffix to "1".
                    var splitTestsData = new SplitTestServerData(JSON.Parse("{" +
                        "\"status\":\"200\", " +
                        "\"data\":[ " +
                            "{" +
                                "\"slug\":\"split_test_packages\", " +
                                "\"ver\":\"0\", " +
                                "\"refs\":[ \"aaa\" ], " +
                                "\"res\":[ " +
                                    "{\"n\":\"packages_group\", \"v\":\"tow1_test1_v1\"}," +
                                    "{\"n\":\"packages_trackings_suffix\", \"v\":\"1\"} " +
                                "]" +
                            "}" +
                    "]}"));

                    // Publishing the update with a null first argument pushes the fake test data
                    // as if it had come from the server.
                    EventBus.Instance.Publish(new SplitTestDataUpdate(null, splitTestsData));
                }
            }
        );
        eventBus.Publish(
            new AddDebugFunction
            {
                name = "Shops/ABTest/TOW1 test1 v2",
                function = () =>
                {
                    // Same response shape as the v1 entry, but with group "tow1_test1_v2" and
                    // tracking suffix "2".
                    var splitTestsData = new SplitTestServerData(JSON.Parse("{" +
                        "\"status\":\"200\", " +
                        "\"data\":[ " +
                            "{" +
                                "\"slug\":\"split_test_packages\", " +
                                "\"ver\":\"0\", " +
                                "\"refs\":[ \"aaa\" ], " +
                                "\"res\":[ " +
                                    "{\"n\":\"packages_group\", \"v\":\"tow1_test1_v2\"}," +
                                    "{\"n\":\"packages_trackings_suffix\", \"v\":\"2\"}  " +
                                "]" +
                            "}" +
                    "]}"));

                    EventBus.Instance.Publish(new SplitTestDataUpdate(null, splitTestsData));
                }
            }
        );
        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Next validation fail", function = () =>
                {
                    return;
                }
            }
        );
    }


    private void AtGameStart(GameChannel.StartGame e)
    {
        currentGamePlayers = e.players;
        localPlayer = null;
        // The last non-local player becomes otherRandomPlayer. localPlayer is reset first, but
        // otherRandomPlayer keeps its old value until one is found or AtGameEnd clears it.
        foreach (var p in currentGamePlayers)
        {
            if (p.isLocalPlayer) 
            {
                localPlayer = p;
            } 
            else
            {
                otherRandomPlayer = p;
            }
        }
    }

    private void AtGameEnd(GameChannel.StopGame e)
    {
        localPlayer = null;
        otherRandomPlayer = null;
        currentGamePlayers = null;
    }

    private void OpenNarrowLossshop()
    {
        // Without both players, opens the narrow-loss screen directly with true.
        if (localPlayer == null || otherRandomPlayer == null)
        {
            eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.NarrowLossShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), true));
            return;
        }
        // This sequence do lose a game and sets score players to 20 and 19 for calculating narrow defeat
        var seq = DOTween.Sequence();
        // Sets the opponent to 20 and the local player to 19, announces each score on the board
        // bus, then enables the new-game button.
        seq.AppendCallback(() => {
            otherRandomPlayer.gameData.SetPlayerScore(20);
            otherRandomPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(20, 0, otherRandomPlayer, null, false));
            localPlayer.gameData.SetPlayerScore(19);
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(19, 0, otherRandomPlayer, null, false));
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
        });
        // Half-second gap between the score updates and the simulated click.
        seq.AppendInterval(0.5f);
        seq.AppendCallback(() => {
            // Clicks the scene's NewGameButton through the event system as a pointer click.
            // Nothing happens if there is none.
            NewGameButton btn = FindObjectOfType<NewGameButton>();
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            if (btn != null)
            {
                ExecuteEvents.Execute(btn.gameObject, pointer, ExecuteEvents.pointerClickHandler);
            }
        });
        seq.Play();
    }
}
