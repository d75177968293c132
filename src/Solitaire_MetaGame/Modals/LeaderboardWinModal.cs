/*
 * Tournament win modal that shows leaderboard ranks. Attach runs Init, which mounts the ranks and
 * timer slots, caches child objects, places DummyAvatar at the user's avatar spot and hides the
 * real user avatar. Enter tweens a marked AvatarView from elsewhere under the Canvas onto
 * DummyAvatar, then reveals the avatar and timer and schedules either a swipe hint or the slot
 * drag animation. canClose gates the Play and Close actions. Each action may show an interstitial
 * first, and then Play resets navigation to the after-win meta screen while Close opens the
 * rate-us modal.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Leaderboard;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using Jalbelio.Currencies;
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace AlraVex {
	public class LeaderboardWinModal : MHMonoBehaviour, IModalEventListener 
	{
		protected ModalViewModel myModalView;
		protected GameObject DummyAvatar;
		protected GameObject swipeContainer;
		
		protected GameObject slide1;
		protected GameObject slide2;
		
		protected LeaderboardRanksViewModel ldbView;
		
		protected GameObject timerResetGO;
		
		public Text lastWeekText;
		public Button playButton;
		
		/// <summary>
		/// Set true when the avatar tween completes or the slot animations finish. Cleared on hide,
		/// on exit and by the first Play or Close, so each action runs at most once.
		/// </summary>
		protected bool canClose = false;

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			this.Log("LDBWINM", "AtModalAttach");
			myModalView = e.modalViewModel;
			
			Init();
			
			playButton.onClick.AddListener(delegate() {
				// The flag is cleared before any navigation, so a repeated click is ignored while
				// an interstitial is showing.
				if (canClose == false)
					return;
				
				canClose = false;
				
				EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentWin));

                // When an interstitial is available, finishing the modal and resetting the stack
                // wait for XPromoClosed. Otherwise both happen at once.
                if (CrossPromo.RenlaLor.GetInstance().HasAnyValidInterstitials(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN)) {
                    CrossPromo.RenlaLor.GetInstance().ShowAnyInterstitialType(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN);
					EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, (ev) => {
						myModalView.Finish();
						EventBus.Instance.Publish(new NavigationChannel.ResetStack(new MHNavigationChannel.AfterWinTournamentMetaScreen()));
					});
				} else {
					myModalView.Finish();
					EventBus.Instance.Publish(new NavigationChannel.ResetStack(new MHNavigationChannel.AfterWinTournamentMetaScreen()));
				}
				
			});
			
		}
		
		private void Init()
		{
			
			// swipeContainer is looked up before the guard, so it is refreshed on every Init call.
			swipeContainer = this.gameObject.transform.FindChild("SwipeContainer").gameObject;
			
			// A non-null DummyAvatar means Init has already run, so the slot attaches and
			// listeners below are not repeated.
			if(DummyAvatar!=null) return;
			
			// These slot attach requests come before the GetComponentInChildren lookup of the
			// ranks view below.
			EventBus.Instance.Publish( new SlotChannel.AttachPrefab("LeaderboardRanks3", "LeaderboardSlotsAndTimer", "leaderboard_ranks_win") );
			EventBus.Instance.Publish( new SlotChannel.AttachPrefab("LeaderboardResetTimer", "TimerWin", "leaderboard_timer_win") );
			
			DummyAvatar = this.gameObject.transform.FindChild("DummyAvatar").gameObject;
			
			slide1 = transform.Find("Reset/Slide_1").gameObject;
			
			timerResetGO = this.gameObject.transform.Find("Reset/TimerSlot").gameObject;
			
			ldbView = this.GetComponentInChildren<LeaderboardRanksViewModel>();
			
			ldbView.AtEnterAnimationFinished.AddListener(delegate() {
			});
			
			// Play and Close become usable only when the rank slot animations finish.
			ldbView.AtSlotAnimationsFinished.AddListener(delegate() {
				myModalView.ShowCloseButton();
				playButton.gameObject.SetActive(true);
				playButton.interactable = true;
				canClose = true;
			});
			
			ldbView.Init();
			
			Nullable<Vector3> finalAvatarPos = ldbView.GetUserAvatarOriginalPosition();
			
			// With no original position, DummyAvatar keeps its prefab position and becomes the
			// tween target.
			if (finalAvatarPos != null) {
				DummyAvatar.gameObject.transform.position = (Vector3)finalAvatarPos;
			}
			
			// The real user avatar stays hidden until the tweened avatar lands on DummyAvatar.
			ldbView.SetUserAvatarVisibility(false);
		}
		
		public void AtModalShow(ModalChannel.AtModalShow e)
		{
			this.Log("LDBWINM", "AtModalShow");
			
			ShowLastWeekSlide();
		}
		
		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
		}
		
		public void AtModalHide(ModalChannel.AtModalHide e)
		{
			this.canClose = false;
		}
		
		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
			EventBus.Instance.RemoveAllListeners(this);
			ldbView.DetachListeners();
			ldbView = null; // Release
		}
		
		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
			if (canClose == false)
				return;
			
			canClose = false;
			
			if (CrossPromo.RenlaLor.GetInstance().HasAnyValidInterstitials(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED)) {
				CrossPromo.RenlaLor.GetInstance().ShowAnyInterstitialType(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED);
				EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoClosed>(this, (ev) => {
					myModalView.Finish();
					EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.RateUsScreen(Manager.ScreenType.Modal)));
				});
			} else {
				myModalView.Finish();
				EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.RateUsScreen(Manager.ScreenType.Modal)));
			}
		}
		
		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
			this.Log("LDBWINM", "AtModalEnter");
			
			StartAnimationForAvatarInTransition();
			
			ldbView.TriggerInAnimationIfARankUp();
			
			// The node is told at once that the enter animation finished, without waiting for the
			// tween started above.
			AtModalInAnimationFinished();
		}
		
		public void AtModalExit(ModalChannel.AtModalExit e)
		{
			this.canClose = false;
		}
		
		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}
		
		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
		
		public void AtModalInAnimationFinished() {
			this.Log("LDBWINM", "AtModalInAnimationFinished");
			myModalView.node.AfterEnterAnimationFinished();
		}
		
		private void ShowLastWeekSlide() {
			
			Boolean hasNoTournamentsFromLastWeek = true;	// Used to disallow the mesage showing when only abandons were played (the rank is survincing from past weeks in which there mustn't have been abandons)
			if (ldbView.ldb.HasRanksFor(LeaderboardTypes.Types.GLOBAL_WEEKLY))	// Guard because doing GetRank when no rank exist triggers an exception (pretty severe)
			{
				Nullable<Int32> ranksFromLastWeek;
				ranksFromLastWeek = ldbView.ldb.GetLatestRank(LeaderboardTypes.Types.GLOBAL_WEEKLY).GetCurrentVersionPoints();
				// With no points, or at most 1 point (for example 1), the flag stays true. With 3
				// points it becomes false and the last-week slide is skipped.
				hasNoTournamentsFromLastWeek = ranksFromLastWeek==null || (ranksFromLastWeek!=null && ranksFromLastWeek<=1);
			}
			
			// The slide shows only when last-week data exists, the flag is true and last week's
			// tournament count is positive.
			if ( ldbView.HasLastWeekData()	// There was an ldb last week
			    && hasNoTournamentsFromLastWeek
			    && ldbView.GetLastWeekTournamentsCount()>0
			   )
			{
				var text = Language.Get("LDB_LAST_WEEK",
					new Dictionary<string, string>()
					{
						{"tournaments_count", ldbView.GetLastWeekTournamentsCount().ToString()},
						{"rank", ldbView.GetLastWeekRank().ToString()}
				});
				lastWeekText.text = text;
				this.slide1.SetActive(true);
			}
			else	// There was NOT an ldb last week
			{
				LastWeekSlideFinishedInAnimation();
			}
		}
		
		public void AtNextButtonClick() {
			AnimationHelper.StartAllAnimationsInChildren(gameObject,"SLIDE1_OUT");
		}
		
		public void LastWeekSlideFinishedInAnimation() {
			
		}
		
		private void StartAnimationForAvatarInTransition() {
			
			NodeTransitionCommonElement transitionElement;
			// The search covers every marked element under the parent Canvas, but only the first
			// one that carries an AvatarView is animated before the method returns.
			foreach (var element in this.transform.GetComponentInParent<Canvas>().gameObject.transform.GetComponentsInChildren<NodeTransitionCommonElement>()) {
				transitionElement = element;
				
				if (transitionElement.gameObject.GetComponent<AvatarView>() != null) {
					
					this.canClose = false;
					
					// Tween duration: 0.5 seconds, or 1 second when the ranks view has a rank-up
					// in-animation.
					float t = 0.5f;
					if (ldbView.HasInAnimationForRankUp()) {
						t = 1f;
					}
					
					var sequence = DOTween.Sequence();
					
					sequence.Append(transitionElement.gameObject.transform.DOMove(DummyAvatar.transform.position, t));
					
					sequence.AppendCallback(() => {
						// Errors in the completion callback are logged. If any step throws,
						// canClose stays false.
						try {
							ldbView.SetUserAvatarVisibility(true);
							
							transitionElement.GetComponent<AvatarView>().ReleaseObject();
							
							timerResetGO.SetActive(true);
							// Invoke is called by method name, so renaming ShowSwipeAnimation
							// breaks the delay silently.
							Invoke("ShowSwipeAnimation", 0.5f);
							
							canClose = true;
						}
						catch (Exception ex) {
							Debug.LogError(ex);
						}
					});
					
					sequence.Play();
					return;
				}
			}
		}
		
		
		private void ShowSwipeAnimation() {
			// On a rank-up, the swipe hint shows and the drag animation waits for
			// AtTouchUserAfterSwipeHint. Otherwise the drag animation starts right away.
			if (ldbView.HasRankUpAnimation()) {
				swipeContainer.SetActive(true);
				
				ldbView.ChangeParentForRowsToSwipe(swipeContainer.transform.FindChild("ParentForRows"));
				
				AnimationHelper.StartAllAnimationsInChildren(gameObject,"SWIPE_IN");
			} else {
				ldbView.TriggerSlotDragAnimation();
			}
		}
		
		public void AtTouchUserAfterSwipeHint() {
			swipeContainer.SetActive(false);
			ldbView.TriggerSlotDragAnimation();
		}
	}
}
