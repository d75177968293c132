/*
 * Binds a CenteredProgressBar to one player's board and moves it in response to the relative-score
 * events published on that board's bus. AttachBoardBus must run before anything else. It caches
 * the bus, the player and the bar, zeroes the width delta, resets the bar to 0 and subscribes.
 * DetachListeners returns early once the bus is null, so OnDestroy and ReleaseObject can both call
 * it.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.VersusSolitaire {
	public class ScoreVersusProgressBar : MHMonoBehaviour, IPoolRelease {
        private Player player;
        private IEventBus boardBus;
				private CenteredProgressBar progressBar;
        public int maxScore = 54;

        public void AttachBoardBus(SolitaireBoardModel board) {
			boardBus = board.myBus;
            player = board.player;
			progressBar = GetComponent<CenteredProgressBar>();
			var rectTransform = GetComponent<RectTransform>();
			if (rectTransform != null) {
				var height = rectTransform.sizeDelta.y;
				rectTransform.sizeDelta = new Vector2(0, height);
			}

			progressBar.UpdateValue(0);
			
			AttachListeners();
		}

		protected void AttachListeners() {
			boardBus.AddListener<GameVersusChannel.RelativeScore>(this, AtRelativeScore);
		}

		protected void AtRelativeScore(GameVersusChannel.RelativeScore e) {
			if (progressBar == null) {
				Logger.Warn("Ignoring score change because this component does not have progressBar");
				return;
			}

			// take current score plus (delta that will make this team win * 0.4 of damage to the opponent)
			var smooth = 24f;
			var smoothForce = 0.4f;
			var rel = e.GetRelativeDifference(player);
			// A player who is ahead gets a boost toward 24 that shrinks as the lead grows. For rel
			// 10: (24-10)*0.4 = 5.6, giving 15.6 and 15.6/54 ≈ 0.29. For rel 30 the boost is
			// max(0, -2.4) = 0, giving 30/54 ≈ 0.56. When rel is 0 or below, score is max(0,
			// rel/54) = 0.
			var adjustedRel = rel + (rel > 0 ? Mathf.Max(0, (smooth - rel) * smoothForce) : 0);
			// Values above 1 can occur once rel exceeds maxScore, but UpdateValue clamps every
			// tween step to 0..1.
			var score = Mathf.Max(0, adjustedRel / maxScore);
			this.Log("Player " + player + " has bar " + score + " relative:" + e.GetRelativeDifference(player));

			progressBar.TweenValue(score);
		}

        public void DetachListeners() {
            if(boardBus == null) {
                return;
            }
            boardBus.RemoveAllListeners(this);
            boardBus = null;
            player = null;
        }

        public void OnDestroy() {
            DetachListeners();
        }

        public void ReleaseObject() {
			// Listeners are removed before the object returns to the pool, so a reused bar does
			// not keep reacting to the previous board's bus.
			DetachListeners();
			PoolManager.ReleaseObject(gameObject);
        }
    }
}
