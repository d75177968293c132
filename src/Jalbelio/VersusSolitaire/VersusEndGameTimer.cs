/*
 * Shows a versus player's end-game countdown. AttachToBoard subscribes to the end-game bus;
 * StartEndGameTimer hands in a SmarterTimer whose step changes redraw the seconds and whose first
 * Finished status publishes ElapsedEndGameTimer for this player. DetachListeners undoes both
 * subscriptions and runs on reattach, destroy and pool release.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Timers;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.VersusSolitaire {
	/// <summary>
	/// The end-game countdown on a versus board. Hidden until one player got stuck and the end-game manager starts its
	/// timer; then it shows the seconds left, and when they run out it tells the manager this player's time is over.
	/// </summary>
	public class VersusEndGameTimer : MHMonoBehaviour, IPoolRelease {
		public Text timerText;
		public GameObject container;

		protected IEventBus endGameBus;
		protected Player player;
		protected SmarterTimer timer;
		protected bool elapsed;

		public void AttachToBoard(IEventBus endGameBus, Player player) {
			// Detaching first keeps a reused instance from listening to the previous bus or timer.
			DetachListeners();
			this.endGameBus = endGameBus;
			this.player = player;
			// Reset so the new board can report its elapsed time once more.
			elapsed = false;
			SetVisible(false);
			if (endGameBus != null) {
				endGameBus.AddListener<BoardChannel.StartEndGameTimer>(this, AtStartEndGameTimer);
			}
		}

		protected void AtStartEndGameTimer(BoardChannel.StartEndGameTimer e) {
			// Ignores a missing timer and the one already followed, which would otherwise add its
			// listeners twice.
			if (e.timer == null || timer == e.timer) {
				return;
			}
			timer = e.timer;
			timer.StepChanged.AddListener(AtStepChanged);
			timer.StatusChanged.AddListener(AtStatusChanged);
			SetVisible(true);
			UpdateText();
		}

		protected void AtStepChanged(SmarterCountdown countdown) {
			UpdateText();
		}

		protected void AtStatusChanged(SmarterCountdown.Status status) {
			// elapsed makes the report happen only once, even if Finished is signalled again.
			if (status != SmarterCountdown.Status.Finished || elapsed) {
				return;
			}
			elapsed = true;
			if (endGameBus != null) {
				endGameBus.Publish(new BoardChannel.ElapsedEndGameTimer(player));
			}
		}

		protected void UpdateText() {
			if (timerText != null && timer != null) {
				timerText.text = timer.GetCurrentTime().ToString();
			}
		}

		protected void SetVisible(bool visible) {
			// The container is preferred; without one only the text object is toggled.
			if (container != null) {
				container.SetActive(visible);
			} else if (timerText != null) {
				timerText.gameObject.SetActive(visible);
			}
		}

		protected void DetachListeners() {
			if (endGameBus != null) {
				endGameBus.RemoveAllListeners(this);
			}
			if (timer != null) {
				timer.StepChanged.RemoveListener(AtStepChanged);
				timer.StatusChanged.RemoveListener(AtStatusChanged);
				// Cleared so the same timer, handed in again later, is followed again.
				timer = null;
			}
			endGameBus = null;
		}

		void OnDestroy() {
			DetachListeners();
		}

		public void ReleaseObject() {
			DetachListeners();
			player = null;
			PoolManager.ReleaseObject(gameObject);
		}
	}
}
