/*
 * A versus board's pause button: a press goes through a throttle to Pause, which publishes
 * PauseGame and opens the versus pause modal. The game's pause, resume and before-stop events keep
 * the paused flag and the button's interactable state in step. Init may run again when the object
 * comes back from the pool.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.VersusSolitaire {
	/// <summary>
	/// The pause button on a versus board: pauses the round and opens the pause ribbon (both players must press
	/// ready to go on). It cannot be pressed while the game is paused.
	/// </summary>
	public class PauseButtonBoardVM : MHMonoBehaviour, IPoolRelease {
		public Button button;

		protected ThrottleCallback clickTrigger;
		protected bool paused;

		public void Init() {
			if (button == null) {
				button = GetComponentInChildren<Button>(true);
			}
			paused = false;
			// Clicks reach Pause only through clickTrigger, set to a throttleTime of one second.
			clickTrigger = new ThrottleCallback(Pause, "VersusPauseButton");
			clickTrigger.throttleTime = 1f;
			if (button != null) {
				// Clearing first keeps a repeated Init from stacking click handlers.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => clickTrigger.Trigger());
				button.interactable = true;
			}

			// Same for bus listeners, so reuse does not subscribe twice.
			EventBus.Instance.RemoveAllListeners(this);
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, e => SetPaused(true));
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, e => SetPaused(false));
			// A stopping game locks the button as if paused.
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, e => SetPaused(true));
		}

		protected void SetPaused(bool value) {
			paused = value;
			if (button != null) {
				button.interactable = !value;
			}
		}

		protected void Pause() {
			// Backs up the disabled button when a press is already queued.
			if (paused) {
				return;
			}
			EventBus.Instance.Publish(new GameChannel.PauseGame());
			EventBus.Instance.Publish(new NavigationChannel.Open(new VersusNavigationChannel.VersusPauseModalScreen(Manager.ScreenType.Modal)));
		}

		void OnDestroy() {
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void ReleaseObject() {
			EventBus.Instance.RemoveAllListeners(this);
			if (button != null) {
				button.onClick.RemoveAllListeners();
			}
			PoolManager.ReleaseObject(gameObject);
		}
	}
}
