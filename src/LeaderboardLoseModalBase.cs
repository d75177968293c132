/*
 * Base behaviour of the modal shown after a lost tournament while its cooldown runs. On attach it
 * captures the tournament manager, announces the cooldown start, tracks whether the shop modal is
 * open, and closes itself when the cooldown is cleared. It then builds a countdown from the
 * remaining seconds and finally calls the AfterAttach hook. Showing starts the countdown, and
 * detaching stops it and removes every bus listener registered with this object. canClose only
 * lets a close click through between the end of the in-animation and the next hide or exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Timers;
using Jalbelio.Leaderboard;
using AlraVex;
using Jalbelio.Notifications;
using CrossPromo;
using static Jalbelio.Events.XPromoChannel;

public class LeaderboardLoseModalBase : Jalbelio.Base.MHMonoBehaviour, Jalbelio.Modals.IModalEventListener
{
	protected TournamentManager tournamentManager;
	protected Jalbelio.Modals.ModalViewModel myModalView;

	protected bool anotherModalIsOn = false;
	protected SmarterCountdown countdown;
	protected LeaderboardRanksViewModel leaderboardRanks;

	protected bool canClose = false;

	/// <summary>
	/// Subclasses fill this list, and all its objects are deactivated when the countdown finishes.
	/// </summary>
	protected List<GameObject> costObjects = new List<GameObject>(5);

	public int timerSlotYOffsetForNoData = 170;

	/// <summary>
	/// Reset on every attach; when true, the last-week slide is always allowed and shows the fixed
	/// values 10 and 2.
	/// </summary>
	protected bool forceShowLastWeekSlide = false;

	public void AtModalAttach (Jalbelio.Events.ModalChannel.AtModalAttach e)
	{
		forceShowLastWeekSlide = false;

		myModalView = e.modalViewModel;

		// The code below dereferences tournamentManager right after this registration, so it only
		// works if the provider answers during AddListener.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
			tournamentManager = (BaseTournamentManager)ev.instance as TournamentManager;
		});

		EventBus.Instance.Publish(new TournamentChannel.CooldownStarted());

		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, delegate (ShopChannel.ShopModalOpened ev) {
			anotherModalIsOn = true;
		});

		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, delegate (ShopChannel.ShopModalFinished ev) {
			anotherModalIsOn = false;
		});

		// The start buttons publish CooldownFinished after a paid or free reset, so this closes
		// the modal and cancels the pending cooldown-cleared notification.
		EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this, delegate (TournamentChannel.CooldownFinished ev) {
			canClose = false;
			EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.CooldownCleared));

			myModalView.Finish();
		});

		// The count stays 0 unless the stats provider answers during registration, so a missing
		// answer also leads to the reset below. For example, 1 tournament played resets the
		// cooldown, and the countdown then starts from 0.
		int tournamentsPlayed = 0;
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<StatsManager> ev) {
			tournamentsPlayed = ev.instance.GetTournamentsPlayed();
		});
		if (tournamentsPlayed <= 1)
		{
			Logger.Info("We reset the cooldown, because #222 no CD first tournament");
			tournamentManager.ResetCooldown();
		}

		countdown = new SmarterCountdown("LeaderboardLoseCooldown");
		// This is read after the possible reset, so the countdown target matches the manager's
		// current state.
		countdown.countToSeconds = tournamentManager.GetCooldownSecondsRemained();

		Logger.Info("LDB cooldown found " + tournamentManager.GetCooldownSecondsRemained());

		countdown.StepChanged.AddListener(delegate(SmarterCountdown instance) {
			TournamentCooldownTimerValueChanged(instance.GetCurrentStepAsClock());
		});
		countdown.StatusChanged.AddListener(delegate(SmarterCountdown.Status newStatus) {
			Logger.Info("LLM" + newStatus);
			if (newStatus == SmarterCountdown.Status.Finished)
			{
				// Cost objects are hidden before the subclass hook runs, so an ended cooldown no
				// longer shows a price.
				if(costObjects != null)
				foreach(GameObject go in costObjects)
				{
					go.SetActive(false);
				}
				TournamentCooldownTimerFinished();
			}
		});

		// Runs last, so overrides can rely on countdown and tournamentManager already being set.
		AfterAttach ();
	}

	protected virtual void AfterAttach()
	{
	}

	public void AtModalShow(Jalbelio.Events.ModalChannel.AtModalShow e)
	{
		StartCoroutine(ShowModal());
	}

	protected virtual IEnumerator ShowModal()
	{
		if (countdown != null) countdown.StartCount();
		yield break;
	}

	public void AtModalClickOverlay (Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
	{

	}

	public void AtModalHide (Jalbelio.Events.ModalChannel.AtModalHide e)
	{
		canClose = false;
	}

	/// <summary>
	/// Stops the countdown and drops the ranks listeners, pending Invoke calls and all bus
	/// listeners of this object, including those added by subclasses.
	/// </summary>
	public void AtModalDetach (Jalbelio.Events.ModalChannel.AtModalDetach e)
	{
		if(countdown != null)
		{
			countdown.StopCount();
			countdown = null;
		}
		if(leaderboardRanks != null)
		{
			leaderboardRanks.DetachListeners();
		}

		CancelInvoke();
		EventBus.Instance.RemoveAllListeners(this);
	}

	public void AtModalEnter (Jalbelio.Events.ModalChannel.AtModalEnter e){}
	public void AtModalExit (Jalbelio.Events.ModalChannel.AtModalExit e)
	{
		canClose = false;
	}
	public void AtModalInAnimationFinished (Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
	{
		canClose = true;
	}
	public void AtModalOutAnimationFinished (Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
	{
	}
	public virtual void AtModalClickClose (Jalbelio.Events.ModalChannel.AtModalTouchClose e)
	{
		// Any accepted click clears canClose at once, so a double tap is handled only once.
		if (!canClose)
			return;
		canClose = false;

		if (anotherModalIsOn)
		{
			// The first close after the shop modal opened only clears the flag and keeps the modal
			// open.
			anotherModalIsOn = false;
			return;
		}

		if (RenlaLor.GetInstance().HasAnyValidInterstitials(MHxPromo.PlacementZone.INTERSTITIAL_IN_COOLDOWN_LOST))
		{
			// When an interstitial is shown, the navigation reset waits for XPromoClosed instead
			// of happening now.
			RenlaLor.GetInstance().ShowAnyInterstitialType(MHxPromo.PlacementZone.INTERSTITIAL_IN_COOLDOWN_LOST);
			anotherModalIsOn = true;

			EventBus.Instance.AddListener<XPromoClosed>(this, delegate(XPromoClosed ev) {
				EventBus.Instance.Publish(new NavigationChannel.ResetStack());
			});
		}
		else
		{
			EventBus.Instance.Publish(new NavigationChannel.ResetStack());
		}
	}

	private void OnDestroy()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	protected bool CanShowLastWeekSlide()
	{
		if(forceShowLastWeekSlide)
		{
			return true;
		}

		// A null weekly point value or one of at most 1 counts as no play this week. For example,
		// 1 point with 3 tournaments last week and last-week data present returns true.
		// leaderboardRanks must already be set.
		bool noPointsThisWeek = true;
		if(leaderboardRanks.ldb.HasRanksFor(LeaderboardTypes.Types.GLOBAL_WEEKLY))
		{
			int? points = leaderboardRanks.ldb.GetLatestRank(LeaderboardTypes.Types.GLOBAL_WEEKLY).GetCurrentVersionPoints();
			noPointsThisWeek = points == null || (points != null && points <= 1);

		}
	
		return leaderboardRanks.HasLastWeekData() && noPointsThisWeek && leaderboardRanks.GetLastWeekTournamentsCount() > 0;
	}

	protected string GetLastWeekText()
	{
		if(forceShowLastWeekSlide)
		{
			return Language.Get("LDB_LAST_WEEK", new Dictionary<string, string>{
				{ "tournaments_count", "10" },
				{ "rank", "2" }
			});
		}

		return Language.Get("LDB_LAST_WEEK", new Dictionary<string, string>{
			{ "tournaments_count", leaderboardRanks.GetLastWeekTournamentsCount().ToString() },
			{ "rank", leaderboardRanks.GetLastWeekRank().ToString() }
		});
	}

	protected virtual void TournamentCooldownTimerValueChanged(string newValue)
	{

	}

	protected virtual void TournamentCooldownTimerFinished()
	{

	}
}
