/*
 * In debug builds, adds "Shops/" entries to the debug menu that open shop modals, reset the
 * welcome-shop flag, or stage a narrow loss. AtGameStart and AtGameEnd keep references to the
 * current game's players. OpenNarrowLossshop uses those references to fake a close final score and
 * press the new-game button.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using DRADAFEN;
using DG.Tweening;
using AlraVex;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Base;
using static Jalbelio.Events.ModalChannel;
using UnityEngine.EventSystems;

public class DebugShops : MHMonoBehaviour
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
            new AddDebugFunction {name = "Shops/Set WelcomeShop Not Shown", function = () =>
                {
                    bool welcomeShopShown = false;
                    // Resets the welcome-shop "shown" flag to false.
                    WelcomePackageShop.SetWelcomeShopModalShown(welcomeShopShown);
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction { name = "Shops/Open narrow loss shop", function = () => { OpenNarrowLossshop(); }
            }
        );

        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Open default shop", function = () =>
                {
                    // The shop entries differ only in the screen type they open and the ShopType
                    // they pass along.
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.defaultShop));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Open zero shop", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.zeroShop));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction {name = "Shops/Open welcome shop", function = () =>
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.welcomeShop));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction
            {
                name = "Shops/Open convert in round",
                function = () =>
                {
                    // Converting in a round has its own screen type, not MagicShopScreen.
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.ConvertDuringRoundScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.convertDuringRound));
                }
            }
        );

        eventBus.Publish(
            new AddDebugFunction {
                name = "Shops/Next validation fail",
                function = () =>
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
        // The last non-local player in the list becomes otherRandomPlayer. That field is not reset
        // here; AtGameEnd clears it.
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
        // Outside a game there are no players to score, so the narrow-loss screen is opened
        // directly with true.
        if (localPlayer == null || otherRandomPlayer == null)
        {
            eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.NarrowLossShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), true));
            return;
        }
        // This sequence do lose a game and sets score players to 20 and 19 for calculating narrow defeat
        var seq = DOTween.Sequence();
        // Gives the opponent 20 and the local player 19, a one-point loss. Each score is set in
        // game data and announced on that player's board bus, and then the new-game button is
        // enabled.
        seq.AppendCallback(() => {
            otherRandomPlayer.gameData.SetPlayerScore(20);
            otherRandomPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(20, 0, otherRandomPlayer, null, false));
            localPlayer.gameData.SetPlayerScore(19);
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(19, 0, otherRandomPlayer, null, false));
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
        });
        // Waits half a second before the simulated click, after the score and button events above.
        seq.AppendInterval(0.5f);
        seq.AppendCallback(() => {
            // Finds a NewGameButton in the scene and sends it a pointer click through the event
            // system. If no button is found, nothing happens.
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
