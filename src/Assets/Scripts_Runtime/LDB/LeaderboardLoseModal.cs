/*
 * Runs the leaderboard modal shown when the player has lost. AfterAttach asks for the rank list,
 * the reset timer and, when hasBalanceSlot is set, a currency balance to be attached into slots.
 * It looks up the slide objects, registers the cost-related ones in costObjects and hides both
 * second-slide variants. The ShowModal coroutine then spreads its set-up over several frames: it
 * fills the ranks, starts the countdown, moves the timer slot when needed and shows either the
 * last-week slide or a second slide. The close button appears last. tournamentWNCDManager is
 * shared state that only an async provider event fills, and it decides which second slide is used.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardLoseModal : LeaderboardLoseModalBase
{
	Text cooldownText;
	protected GameObject slide1;
	protected GameObject slide2;
    protected GameObject resetTimerSlot;
	protected GameObject slide2TWNCD;
	public Text lastWeekText; 
	protected AlraVex.TournamentWithoutCooldownManager tournamentWNCDManager;
	public bool hasBalanceSlot;
	protected override void AfterAttach()
	{
		EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardRanks3", "LeaderboardSlotsAndTimer", "leaderboard_ranks_lose", null, this.gameObject));
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardResetTimer", "Timer", "leaderboard_timer_lose", null, this.gameObject));
		if(hasBalanceSlot){
            // The callback gets the instantiated balance prefab and hands this modal to its
            // BalanceHolder. A prefab without that component throws instead of silently showing an
            // empty balance.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", delegate (GameObject go) {
                BalanceHolder bh = go.GetComponent<BalanceHolder>();
                if(bh != null) {
                    bh.AddComponentsInHolders(gameObject, null, true, this);
                } else {
                    throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                }
            }, this.gameObject));
        }

		// The manager is stored only when the provider event is delivered. If it has not arrived
		// by the time the TWNCD objects are set up below, the free-tournament count text is left
		// as in the prefab.
		EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.TournamentWithoutCooldownManager>>(this, delegate (ProviderRequestAsync<AlraVex.TournamentWithoutCooldownManager> ev) 
		{ 
			tournamentWNCDManager = ev.instance;
		});
		

        // A missing RanksSlot path only logs the exception, so leaderboardRanks is not assigned
        // here and the null checks in ShowModal and RearrangeViewsIfNeeded skip it.
        try {
			GameObject go = this.transform.FindChild("RanksSlot/LeaderboardSlotsAndTimer").gameObject;
            leaderboardRanks = go.GetComponent<AlraVex.LeaderboardRanksViewModel>();
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
		GameObject slide2Cooldown = transform.Find ("Reset/Slide2/TimeToNext").gameObject;
		cooldownText = slide2Cooldown.transform.Find ("CooldownText").GetComponent<Text>();
		slide1 = gameObject.transform.Find ("Reset/Slide1").gameObject;
		slide2 = gameObject.transform.Find ("Reset/Slide2").gameObject;
		costObjects.Add(slide2.transform.Find ("CostText").gameObject);
		costObjects.Add(slide2Cooldown);
		// Slide2TWNCD is optional in the prefab, and Find returns null when it is absent. Only a
		// missing child below it throws, and that is logged so the rest of the set-up still runs.
		try
		{
			Transform t = gameObject.transform.Find("Reset/Slide2TWNCD");
			if(t != null)
			{
				slide2TWNCD = t.gameObject;
				costObjects.Add(slide2TWNCD.transform.Find("balance_twncd").gameObject);
				costObjects.Add(slide2TWNCD.transform.Find("CostText").gameObject);
				if(tournamentWNCDManager != null)
					slide2TWNCD.transform.Find("balance_twncd/Balance").gameObject.GetComponent<Text>().text = tournamentWNCDManager.GetAvailableFreeTournaments() + " X";

				// Both second-slide variants start hidden so that ShowSlide2 can later turn on
				// exactly one of them.
				slide2TWNCD.SetActive(false);
			}
		}
		catch(Exception e)
		{
			Debug.Log("Cannot find TWNCD objects in prefab.");
			Debug.LogException(e);
		}
        slide2.SetActive (false);

		resetTimerSlot = gameObject.transform.Find ("Reset/TimerSlot").gameObject;
		lastWeekText = gameObject.transform.Find("Reset/Slide1/ResetPanel/Text").gameObject.GetComponent<Text>();
	}

	protected override IEnumerator ShowModal()
	{
		// Each yield pushes the next step to a later frame, so ranks, countdown, layout, slide and
		// close button come up in that order on successive frames.
		yield return null; 
        if(leaderboardRanks != null) 
        {
            leaderboardRanks.Init();
        } 

		if(countdown != null)
		{
            yield return null;
    		countdown.StartCount();
		}
        RearrangeViewsIfNeeded();

        yield return null; 
        ShowLastWeekSlide();



        yield return null;
		myModalView.ShowCloseButton();
	}

	void RearrangeViewsIfNeeded()
	{
		// The timer slot is moved only when the rank list is showing its no-wins error. The offset
		// is added to the local y, so y = -120 with timerSlotYOffsetForNoData = 50 becomes -70.
		if(leaderboardRanks != null && leaderboardRanks.IsErrorNoWinsActiveOnScreen())
		{
			Vector3 pos = resetTimerSlot.transform.localPosition;
			pos.y += timerSlotYOffsetForNoData;
			resetTimerSlot.transform.localPosition = pos;
		}
	}

    void ShowLastWeekSlide() {
        // When the last-week slide cannot be shown, the modal goes straight to a second slide
        // without the slide-1 out animation.
        if(CanShowLastWeekSlide()) {
			lastWeekText.text = GetLastWeekText();

            slide1.SetActive (true);
        } else {
            ShowSlide2();
        }
        
    }

    /// <summary>
    /// This only starts the SLIDE1_OUT animations. Slide 2 is shown later, when
    /// Slide1FinishedOutAnimation is called.
    /// </summary>
    public void AtNextButtonClick() {
        AnimationHelper.StartAllAnimationsInChildren(gameObject, "SLIDE1_OUT");
    }

	public void Slide1FinishedOutAnimation()
	{
		ShowSlide2();
	}

	void ShowSlide2()
	{
		// The free-tournament variant needs three things: the manager has arrived, the prefab has
		// the object, and free tournaments are available. Otherwise the normal cost slide is used.
		if(tournamentWNCDManager != null && slide2TWNCD != null && tournamentWNCDManager.CheckAvailableFreeTournaments())
		{
			slide2TWNCD.SetActive(true);
		}
		else
		{
			slide2.SetActive (true);
		}
	}

	protected override void TournamentCooldownTimerValueChanged(string newValue)
	{
		// cooldownText is only assigned in AfterAttach, so values arriving before that are
		// dropped.
		if(cooldownText != null)
        {
        	cooldownText.text = newValue;
        }
	}
}
