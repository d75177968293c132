/*
 * Keeps a Text showing a board player's score: AttachToBoardBus listens for ScoreUpdateEvent on
 * the board bus and shows the current score at once, and Detach removes the listener on re-attach
 * and destroy.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.UI;

namespace AlraVex
{
	/// <summary>Shows a board player's score in the Text of this object (or of its children), kept up to date by BoardChannel.ScoreUpdateEvent.</summary>
	public class ScoreView : MHMonoBehaviour
	{
		public Text scoreText;
		protected IEventBus boardBus;
		protected Player player;

		public void AttachToBoardBus(SolitaireBoardModel board)
		{
			Detach();
			boardBus = board.myBus;
			player = board.player;
			if (scoreText == null) {
				scoreText = GetComponentInChildren<Text>();
			}
			boardBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
			// Shows 0 when the player or its game data is missing.
			ShowScore(player != null && player.gameData != null ? player.gameData.GetPlayerScore() : 0);
		}

		protected void AtScoreUpdateEvent(BoardChannel.ScoreUpdateEvent e)
		{
			// Skips another player's score; an event with no player, or a view with no player, is
			// always shown.
			if (player != null && e.player != null && e.player != player) {
				return;
			}
			ShowScore(e.score);
		}

		protected void ShowScore(int score)
		{
			if (scoreText != null) {
				scoreText.text = score.ToString();
			}
		}

		protected void Detach()
		{
			if (boardBus != null) {
				boardBus.RemoveAllListeners(this);
				boardBus = null;
			}
		}

		void OnDestroy()
		{
			Detach();
		}
	}
}
