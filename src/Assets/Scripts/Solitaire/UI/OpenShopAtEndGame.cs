/*
 * On every game start, waits one second. It then opens the magic shop meta screen and ends the
 * game by publishing the before-stop, stop and finished events for the players from that start
 * event.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using AlraVex;
using Jalbelio.Navigation;
using System.Collections.Generic;

public class OpenShopAtEndGame : MHMonoBehaviour
{
    private List<Player> currentGamePlayers;
    GameChannel.StartGame e;

    private void Start()
    {
        base.Start();
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }
    
    private void AtStartGame(GameChannel.StartGame e)
    {
        this.e = e;
        // Invoke finds AtStartGame2 by its name string, so that method must keep this exact name.
        // The handler reads the event from field e, so a second start within the second replaces
        // it.
        Invoke("AtStartGame2", 1f);
    }
    
    private void AtStartGame2()
    {
        currentGamePlayers = e.players;
        EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new AlraVex.MHNavigationChannel.MagicShopMetaScreen()));
        eventBus.Publish(new GameChannel.BeforeStopGame());
        eventBus.Publish(new GameChannel.StopGame());
        eventBus.Publish(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers)));
    }
}
