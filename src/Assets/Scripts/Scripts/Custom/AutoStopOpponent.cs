using UnityEngine;
using Jalbelio.Events;

public class AutoStopOpponent : MonoBehaviour
{
    private void Start()
    {
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }

    private void AtStartGame(GameChannel.StartGame e)
    {
        foreach(AlraVex.Player player in e.players)
        {
            if(!player.isLocalPlayer)
            {
                player.managers.playerAutoController.Stop();
            }
        }
    }
}
