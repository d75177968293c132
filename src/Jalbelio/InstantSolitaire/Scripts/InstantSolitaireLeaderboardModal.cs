/*
 * Runs a leaderboard results modal for Instant Solitaire by reacting to modal lifecycle events. On
 * show it attaches the ranks prefab into the modal's "Ranks" slot and reveals the timer once ranks
 * exist. When the in-animation ends it plays an optional rank-up animation, then enables closing.
 * The canClose flag gates every close path until that point. When the out-animation ends,
 * didPressPlay decides whether navigation resets to the win or the lose meta screen.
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

namespace Jalbelio.InstantSolitaire {
	public class InstantSolitaireLeaderboardModal : MHMonoBehaviour, IModalEventListener {
		ModalViewModel myModalView;
		
		/// <summary>
		/// Stays false until the rank animation has finished or been skipped; overlay and close
		/// clicks are ignored before that.
		/// </summary>
		bool canClose = false;
		
		public LeaderboardTimerView timer;
		public float rankUpAnimationDelay = 1f;

		protected LeaderboardRanksViewModel ldbView;
		protected ILeaderboardTypes ldbTypesManager;
		/// <summary>
		/// Set by the play-again button and cleared by an overlay close; it selects the screen the
		/// stack is reset to after the modal leaves.
		/// </summary>
		protected bool didPressPlay = false;

		void Start() {
			base.Start();
		}

		// **********
		// IModalEventListener Implementation
		// **********
		public void AtModalAttach(AtModalAttach e) {
			this.myModalView = e.modalViewModel;
		}
		public void AtModalShow(AtModalShow e) {
			// The prefab callback initialises the ranks view and shows the timer right away if
			// ranks already exist for the current type; otherwise the RankUpdate listener below
			// shows it when ranks arrive.
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboardRanks", "Ranks", "leaderboard_ranks_win", delegate(GameObject go) { 
				ldbView = go.GetComponent<LeaderboardRanksViewModel>();
				ldbView.Init();
				if(ldbView.ldb.HasRanksFor(GetLdbTypesManager().GetCurrentLeaderboardType())) ActivateTimer();
			}, this.gameObject));

			EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, delegate(LeaderboardChannel.RankUpdate ev) {
				ActivateTimer();
			});
		}
		ILeaderboardTypes GetLdbTypesManager() {
			if(ldbTypesManager == null) {
				// Subscribes so the type manager is cached for later calls, and returns whatever
				// is cached at call time.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate(StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) {
					this.ldbTypesManager = ev.instance;
				});
			}
			return ldbTypesManager;
		}
		public void AtModalClickOverlay(AtModalClickOverlay e) {
			if(canClose) {
				didPressPlay = false;
				Finish();
			}
		}
		public void AtModalClickClose(AtModalTouchClose e) {
			if(canClose) {
				Finish();
			}
		}
		public void AtModalHide(AtModalHide e) {}
		public void AtModalDetach(AtModalDetach e) {
			// Drops every EventBus subscription this modal added, including the RankUpdate and
			// provider listeners.
			EventBus.Instance.RemoveAllListeners(this);
		}
		public void AtModalEnter(AtModalEnter e) {}
		public void AtModalExit(AtModalExit e) {}
		public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {
			StartRankAnimation();
		}
		public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) {
			// Releases the ranks view before navigating, because the reset stack replaces this
			// screen.
			ldbView.Release();
			if(didPressPlay) {
				eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack(new MHNavigationChannel.AfterWinTournamentMetaScreen()));
			}
			else {
				eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack(new MHNavigationChannel.AfterLoseTournamentMetaScreen()));
			}
		}

		void StartRankAnimation() {
			if(ldbView.HasRankUpAnimation()) {
				Sequence mySequence = DG.Tweening.DOTween.Sequence();
				mySequence.AppendInterval(this.rankUpAnimationDelay);
				mySequence.AppendCallback(delegate() {
					// The finish listener is added before the drag animation is triggered so its
					// completion cannot be missed.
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
		}

		public void Finish() {
			ldbView.DetachListeners();
			myModalView.Finish();
		}
		void ActivateTimer() {
			if(timer != null && !timer.gameObject.activeSelf) timer.gameObject.SetActive(true);
		}

		public void PlayAgainButtonClicked() {
			didPressPlay = true;
			Finish();
		}
	}
}
