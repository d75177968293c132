/*
 * On the game-start event, sets every player's score: the local player gets myScoreAtStart and
 * every other player gets oppScoreAtStart.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;

public class AutoFakeScores : MonoBehaviour
{
	public byte myScoreAtStart;
	public byte oppScoreAtStart;

	void Start()
	{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
	}

	private void AtStartGame(GameChannel.StartGame e)
	{
			foreach (Player player in e.players)
			{
					if (player.isLocalPlayer)
					{
							player.gameData.SetPlayerScore(myScoreAtStart);
					}
					else
					{
							player.gameData.SetPlayerScore(oppScoreAtStart);
					}
			}
	}
}
