using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Timers;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// The clock of a single player board: counts the seconds played, from the start of the game, stopping while the game
	/// is paused and when it stops. countToSeconds &lt;= 0 counts up without end; otherwise it counts up to that many
	/// seconds. periodsDisplayCount is how many periods (hours, minutes, seconds) the text shows.
	/// </summary>
	public class BoardTimer : MHObject
	{
		public SmarterTimer timer;
		protected IEventBus boardBus;
		protected bool gameRunning;

		public BoardTimer(IEventBus boardBus, int countToSeconds, int periodsDisplayCount)
		{
			this.boardBus = boardBus;
			timer = new SmarterTimer("BoardTimer", 1);
			timer.startValueSeconds = 0;
			// For example, 300 stops the count at 300 seconds. 0 or -1 becomes int.MaxValue, which
			// counts up without end.
			timer.endValueSeconds = countToSeconds > 0 ? countToSeconds : int.MaxValue;
			timer.periodsDisplayCount = periodsDisplayCount;
			AttachListeners();
		}

		protected void AttachListeners()
		{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		protected void AtStartGame(GameChannel.StartGame e)
		{
			// Only StartGame is filtered by board bus. Pause, resume and stop events from any
			// board reach this timer.
			if (e.boardBus != boardBus)
			{
				return;
			}
			gameRunning = true;
			timer.StartCount();
		}

		protected void AtPauseGame(GameChannel.PauseGame e)
		{
			// gameRunning keeps a pause before the start, or after the stop, from touching the
			// timer.
			if (gameRunning && timer.CurrentStatus == SmarterCountdown.Status.Running)
			{
				timer.StopCount();
			}
		}

		protected void AtResumeGame(GameChannel.ResumeGame e)
		{
			if (gameRunning && timer.CurrentStatus == SmarterCountdown.Status.Stopped)
			{
				// Restarts from the elapsed value, so the paused span is not counted.
				timer.RestartFromValue(timer.GetCurrentTime());
			}
		}

		protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			gameRunning = false;
			timer.StopCount();
		}

		protected void AtStopGame(GameChannel.StopGame e)
		{
			gameRunning = false;
			timer.StopCount();
			// Only StopGame removes the listeners. BeforeStopGame just halts the count.
			EventBus.Instance.RemoveAllListeners(this);
		}

		public int GetSecondsPlayed()
		{
			return timer.GetCurrentTime();
		}
	}
}
