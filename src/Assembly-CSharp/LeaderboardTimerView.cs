/*
 * Shows the time left until the current leaderboard resets as a two-period countdown. The
 * countdown starts only once both the LeaderboardBase and the leaderboard-types provider have
 * answered over the event bus. The leaderboard callback calls InitCountdown, which registers for
 * the types provider and returns while it is missing; the types callback then calls InitCountdown
 * again. The view deactivates itself when there is no rank data for the current type or when three
 * seconds or fewer remain.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Timers;

[DisallowMultipleComponent]
public class LeaderboardTimerView : MHMonoBehaviour 
{
    SmarterCountdown countdown;
    Text text;
	LeaderboardBase ldb;
    Jalbelio.Leaderboard.ILeaderboardTypes ldbTypesManager;

	void Start ()
	{
		base.Start ();

        text = transform.FindChild ("DaysHoursMinsSecs").gameObject.GetComponent<Text>();
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase> > (this, AtLeaderboardManager);
	}

	void AtLeaderboardManager (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
	{
		ldb = ev.instance;
		InitCountdown ();
	}
    
    Jalbelio.Leaderboard.ILeaderboardTypes GetLdbTypesManager()
    {
        if (ldbTypesManager == null)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Leaderboard.ILeaderboardTypes>>(
                this, (StickyChannel.ProviderRequestAsync<Jalbelio.Leaderboard.ILeaderboardTypes> ev) =>
                {
                    ldbTypesManager = ev.instance;
                    InitCountdown ();
                });
        }
        return ldbTypesManager;
    }

    /// <summary>
    /// smarter countdown is started when leaderboard manager is ready
    /// </summary>
	void InitCountdown ()
	{
		Jalbelio.Leaderboard.ILeaderboardTypes ldbTypes = this.GetLdbTypesManager();
		// Returns while the types manager is unknown or a countdown already exists, so a second
		// callback never starts a second countdown.
		if (ldbTypes == null || countdown != null)
			return;
		if (!ldb.HasRanksFor (ldbTypes.GetCurrentLeaderboardType()))
		{
			gameObject.SetActive (false);
			return;
		}


		countdown = new SmarterCountdown ("LeaderboardTimerView", null);	
        countdown.countToSeconds = ldb.GetLatestRank(GetLdbTypesManager().GetCurrentLeaderboardType()).GetSecondsUntilReset();

        countdown.periodsDisplayCount = 2;
		
		// A value of 3 seconds or less counts as invalid and hides the view.
		if (countdown.countToSeconds <= 3)
		{
			Debug.LogError("LeaderboardTimerView received 0 GetSecondsUntilReset");
			gameObject.SetActive (false);
			return;
		}

		countdown.StatusChanged.AddListener ((SmarterCountdown.Status newStatus) => 
             {
            // do nothing on status change
            });
		
		countdown.StepChanged.AddListener ((SmarterCountdown instance) => 
        	{
			// Each step change rewrites the label with the countdown's current text.
			text.text = instance.GetCurrentStepAsText (true);
		});
		countdown.StartCount ();
		
	}

	void OnDestroy ()
	{
		ldb = null;
		countdown = null;
		// Drops the references and unregisters every listener this view added.
		EventBus.Instance.RemoveAllListeners (this);
	}

}
