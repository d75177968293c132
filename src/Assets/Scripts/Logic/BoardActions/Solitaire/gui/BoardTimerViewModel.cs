/*
 * Shows the board player's timer as a clock: AttachToBoard hooks AtStepChanged to the timer's
 * StepChanged and draws once, and Detach, run on re-attach and destroy, unhooks it.
 */
using Jalbelio.Base;
using Jalbelio.Timers;
using UnityEngine.UI;

namespace AlraVex
{
	/// <summary>Shows the board player's BoardTimer as a clock (minutes:seconds) in the Text of this object or its children.</summary>
	public class BoardTimerViewModel : MHMonoBehaviour
	{
		public Text timerText;
		public string clockFormat = "m:S";
		protected SmarterTimer timer;

		public void AttachToBoard(SolitaireBoardModel board)
		{
			// Drops the listener on a previous board's timer, so re-attaching never redraws from
			// two timers.
			Detach();
			if (timerText == null) {
				timerText = GetComponentInChildren<Text>();
			}
			if (board.player == null || board.player.gameData == null || board.player.gameData.boardTimer == null) {
				Logger.Warn("BoardTimerViewModel: the board player has no BoardTimer");
				return;
			}
			timer = board.player.gameData.boardTimer.timer;
			timer.StepChanged.AddListener(AtStepChanged);
			// Draws the current step now instead of waiting for the next change.
			AtStepChanged(timer);
		}

		protected void AtStepChanged(SmarterCountdown countdown)
		{
			if (timerText != null) {
				timerText.text = countdown.GetCurrentStepAsClock(clockFormat);
			}
		}

		protected void Detach()
		{
			if (timer != null) {
				timer.StepChanged.RemoveListener(AtStepChanged);
				timer = null;
			}
		}

		void OnDestroy()
		{
			Detach();
		}
	}
}
