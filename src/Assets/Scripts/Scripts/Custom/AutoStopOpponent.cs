using UnityEngine;
using Jalbelio.Events;

/// <summary>
/// At every game start, stops the automatic controllers of all players who are not local.
/// </summary>
public class AutoStopOpponent : MonoBehaviour
{
    private void Start()
    {
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }

    private void AtStartGame(GameChannel.StartGame e)
    {
        // the opponents' controllers start on this same event, after this listener (they are made with each round):
        // stop them once it has gone round
        StartCoroutine(StopOpponents(e));
    }

    private System.Collections.IEnumerator StopOpponents(GameChannel.StartGame e)
    {
        // Waits one frame so that the opponents' controllers have started before Stop is called.
        yield return null;
        foreach(AlraVex.Player player in e.players)
        {
            // The local player's controller is left running.
            if(!player.isLocalPlayer)
            {
                player.managers.playerAutoController.Stop();
            }
        }
    }
}
