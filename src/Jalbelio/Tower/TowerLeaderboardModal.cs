/*
 * Runs the Tower leaderboard modal through modal lifecycle events. On show it attaches the ranks
 * view, shows the timer once ranks exist, and sets the title and info text for the daily or Hall
 * of Fame leaderboard. After the in-animation it plays an optional rank-up animation, then enables
 * closing and, with auto-hide on, closes after timeOnScreen. The close button finishes the modal,
 * while overlay clicks are ignored. EnableAutoHide and ForceDisableRankUpAnimation must be called
 * before the modal is shown to take effect.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Leaderboard;
using Jalbelio.Modals;
using AlraVex;

namespace Jalbelio.Tower {
	public class TowerLeaderboardModal : MHMonoBehaviour, IModalEventListener {
		ModalViewModel myModalView;
		
		bool autoHide = false;
		bool canClose = false;
		
		public LeaderboardTimerView timer;
		public string leaderboardInfoDailytKey;
		public string leaderboardInfoHofKey;
		public string titleDailyKey;
		public string titleHofKey;
		public Text leaderboardTitle;
		public Text leaderboardInfo;
		public float rankUpAnimationDelay = 1f;
		public float timeOnScreen = 4f;

		Sequence autoCloseSequence;
		protected LeaderboardRanksViewModel ldbView;
		protected ILeaderboardTypes ldbTypesManager;
		/// <summary>
		/// One-shot flag: AtModalShow clears it after resetting the rank differences, so only the
		/// next show is affected.
		/// </summary>
		protected bool forceDisableRankUpAnimation = false;

		void Start() {
			base.Start();
		}
		public void EnableAutoHide() {
			this.autoHide = true;
		}
		public void ForceDisableRankUpAnimation() {
			this.forceDisableRankUpAnimation = true;
		}

		// **********
		// IModalEventListener Implementation
		// **********
		public void AtModalAttach(AtModalAttach e) {
			this.myModalView = e.modalViewModel;
		}
		public void AtModalShow(AtModalShow e) {
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboardRanks", "Ranks", "leaderboard_ranks_win", delegate(GameObject go) { 
				ldbView = go.GetComponent<LeaderboardRanksViewModel>();
				ldbView.Init();
				if(ldbView.ldb.HasRanksFor(GetLdbTypesManager().GetCurrentLeaderboardType())) ActivateTimer();
			}, this.gameObject));

			if(forceDisableRankUpAnimation) {
				forceDisableRankUpAnimation = false;
				// Assumes the attached ranks view is a TowerLeaderboardRanksViewModel; resetting
				// its rank differences is meant to suppress the rank-up animation for this show.
				TowerLeaderboardRanksViewModel tldbView = (TowerLeaderboardRanksViewModel)ldbView;
				tldbView.ResetRankUpdatedDifferences();
			}

			EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, delegate(LeaderboardChannel.RankUpdate ev) {
				ActivateTimer();
			});

			// Only TOWER_DAILY gets the daily texts; every other leaderboard type falls through to
			// the Hall of Fame keys.
			if(GetLdbTypesManager().GetCurrentLeaderboardType() == LeaderboardTypes.Types.TOWER_DAILY) {
				this.leaderboardTitle.text = Language.Get(this.titleDailyKey);
				this.leaderboardInfo.text = Language.Get(this.leaderboardInfoDailytKey);
			}
			else {
				this.leaderboardTitle.text = Language.Get(this.titleHofKey);
				this.leaderboardInfo.text = Language.Get(this.leaderboardInfoHofKey);
			}
		}
		ILeaderboardTypes GetLdbTypesManager() {
			if(ldbTypesManager == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate(StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) {
					this.ldbTypesManager = ev.instance;
				});
			}
			return ldbTypesManager;
		}
		/// <summary>
		/// Overlay clicks never close this modal; only the close button or auto-hide can.
		/// </summary>
		public void AtModalClickOverlay(AtModalClickOverlay e) {
		}
		public void AtModalClickClose(AtModalTouchClose e) {
			if(canClose) {
				// Killing a pending auto-close keeps its callback from calling Finish again after
				// the close button already did.
				if(autoCloseSequence != null && autoCloseSequence.IsPlaying()) autoCloseSequence.Kill();
				Finish();
			}
		}
		public void AtModalHide(AtModalHide e) {}
		public void AtModalDetach(AtModalDetach e) {
			EventBus.Instance.RemoveAllListeners(this);
		}
		public void AtModalEnter(AtModalEnter e) {}
		public void AtModalExit(AtModalExit e) {}
		public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {
			StartRankAnimation();
		}
		public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) {}

		void StartRankAnimation() {
			if(ldbView.HasRankUpAnimation()) {
				Sequence mySequence = DG.Tweening.DOTween.Sequence();
				mySequence.AppendInterval(this.rankUpAnimationDelay);
				mySequence.AppendCallback(delegate() {
					// The listener is attached before the drag animation starts so its completion
					// cannot be missed.
					ldbView.AtSlotAnimationsFinished.AddListener(delegate() {
						CloseWithDelay();
					});
					ldbView.TriggerSlotDragAnimation();
				});
				mySequence.Play();
			}
			else {
				CloseWithDelay();
			}
		}
		void CloseWithDelay() {
			canClose = true;
			myModalView.ShowCloseButton();
			// Auto-hide waits timeOnScreen seconds after the close button appears, for example 4
			// seconds with the default value, and then finishes the modal.
			if(autoHide) {
				autoCloseSequence = DG.Tweening.DOTween.Sequence();
				autoCloseSequence.AppendInterval(timeOnScreen);
				autoCloseSequence.AppendCallback(delegate() {
					Finish();
				});
				autoCloseSequence.Play();
			}
		}

		public void Finish() {
			ldbView.DetachListeners();
			myModalView.Finish();

			// Stops a still-running auto-close so it cannot call Finish a second time.
			if(autoCloseSequence != null && autoCloseSequence.IsPlaying()) autoCloseSequence.Kill();
		}

		void ActivateTimer() {
			if(timer != null && !timer.gameObject.activeSelf) timer.gameObject.SetActive(true);
		}
	}
}
