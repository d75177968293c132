/*
 * Runs the end-of-game countdown shown as m:ss, configured by EndGameTimerMHModule (duration
 * defaults to 180 s). StartTimer builds one DOTween sequence: a half-second delay, a first
 * countdown segment, the optional early event on endManagerBus, a second segment down to zero,
 * then the elapsed event. AddMinutesToCounter extends the remaining time up to the configured
 * duration and restarts the sequence. The global PauseGame and ResumeGame events pause and play
 * the sequence. BeforeStopGame kills it without firing its callbacks and removes every global
 * listener. endManagerBus must be assigned before the sequence reaches its callbacks.
 */
using DG.Tweening;
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Framework.Modules;
using Jalbelio.Events;

namespace Jalbelio.Framework.Modules
{
	public class EndGameTimerMHModule : MHModule
	{
		public MHModuleProperty end_game_timer_duration = new MHModuleProperty("end_game_timer_duration", 180);
		public MHModuleProperty end_game_soon = new MHModuleProperty("end_game_soon", true);
		public MHModuleProperty end_game_soon_duration = new MHModuleProperty("end_game_soon_duration", 20);
		public MHModuleProperty end_game_soon_random_duration = new MHModuleProperty("end_game_soon_random_duration", false);
		public MHModuleProperty end_game_soon_random_duration_min = new MHModuleProperty("end_game_soon_random_duration_min", 5);
		public MHModuleProperty end_game_soon_random_duration_max = new MHModuleProperty("end_game_soon_random_duration_max", 15);
	}
}

namespace AlraVex
{
	public class EndGameTimerManager : MHMonoBehaviour
	{
	    public IEventBus endManagerBus;

	    [SerializeField]
	    private Text endGameTimerText;
	    
	    [SerializeField]
	    private Text timeUnitText;

	    /// <summary>
	    /// totalTime is the length of the current run; remainingSeconds is the displayed value,
	    /// written by the tweens.
	    /// </summary>
	    private int totalTime;
	    private int remainingSeconds;

	    private Sequence internalTween;
	    private EndGameTimerMHModule endGameTimerMHModule;
	    
	    /// <summary>
	    /// Gates the early event; a run started from a narrow loss never sends it.
	    /// </summary>
	    private bool sendEndGameFasterEvent = true;
	    
	    void Start()
	    {
		    EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
		    EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
		    EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
	    }

	    /// <summary>
	    /// Fetches the module once and reuses the cached reference.
	    /// </summary>
	    private EndGameTimerMHModule GetModule()
	    {
		    if (this.endGameTimerMHModule == null)
		    {
			    endGameTimerMHModule = GetMHModule<EndGameTimerMHModule>();
		    }
		    
		    return this.endGameTimerMHModule;
	    }

	    public void AddMinutesToCounter(int minutes, bool isFromNarrowLoss = false)
	    {
		    // Extends from what is left, capped at the configured duration. Example with duration
		    // 180: 30 remaining plus 1 minute gives 90, while 5 minutes gives 330, capped to 180.
		    totalTime = remainingSeconds + (minutes * 60);
		    if (totalTime > GetModule().end_game_timer_duration.AsInt) totalTime = GetModule().end_game_timer_duration.AsInt;
		    remainingSeconds = totalTime;
		    if (isFromNarrowLoss)
		    {
			    sendEndGameFasterEvent = false;
		    }
		    else
		    {
			    sendEndGameFasterEvent = GetModule().end_game_soon.AsBool;
		    }

		    StartTimer(isFromNarrowLoss);
	    }
	    
	    public void StartTimer(bool isFromNarrowLoss = false)
	    {
		    
		    this.gameObject.SetActive(true);

		    // A normal start with nothing left resets to the full duration; a narrow-loss start
		    // keeps the values set by AddMinutesToCounter.
		    if (!isFromNarrowLoss && remainingSeconds == 0)
		    {
			    SetSecondsToCount(GetModule().end_game_timer_duration.AsInt);
		    }

		    if (isFromNarrowLoss)
		    {
			    sendEndGameFasterEvent = false;
		    }
		    else
		    {
			    sendEndGameFasterEvent = GetModule().end_game_soon.AsBool;
		    }

		    UpdateEndGameTimerText();

		    
		    //End Game Timer is Activated Earlier
		    int secondsOffsetForConfigurableEvent = GetModule().end_game_soon_duration.AsInt;

		    // Optional random offset; the int Random.Range excludes its max, so defaults 5 and 15
		    // give 5 to 14.
		    if (GetModule().end_game_soon_random_duration.AsBool)
		    {
			    secondsOffsetForConfigurableEvent = Random.Range(
				    GetModule().end_game_soon_random_duration_min.AsInt,
				    GetModule().end_game_soon_random_duration_max.AsInt);
		    }

		    // Kill(false) stops the old sequence without completing it, so its callbacks do not
		    // fire and only one sequence drives remainingSeconds.
		    if (internalTween != null)
		    {
			    internalTween.Kill(false);
		    }

		    internalTween = DOTween.Sequence();
		    internalTween.AppendInterval(.5f);
		    // The first segment lowers the count by the offset over the offset's length in
		    // seconds. With 180 and 20 it goes 180 to 160 in 20 s, then EndGameFaster runs, then
		    // 160 to 0 takes 160 s.
		    internalTween.Append(DOTween.To(() => remainingSeconds, x => remainingSeconds = x, totalTime - secondsOffsetForConfigurableEvent, secondsOffsetForConfigurableEvent).SetEase(Ease.Linear).OnUpdate(UpdateEndGameTimerText));
		    internalTween.AppendCallback(EndGameFaster);
		    internalTween.Append(DOTween.To(() => remainingSeconds, x => remainingSeconds = x, 0, (totalTime - secondsOffsetForConfigurableEvent)).SetEase(Ease.Linear).OnUpdate(UpdateEndGameTimerText));
		    internalTween.AppendCallback(AtEndGameTimerElapsed);
		    // The second argument makes the sequence ignore Time.timeScale, so slow motion or a
		    // zero time scale does not stretch the countdown.
		    internalTween.SetUpdate(UpdateType.Normal, true);
		    internalTween.Play();
	    }

	    private void AtEndGameTimerElapsed()
	    {
		    // Skips the GameObject when it is destroyed; the elapsed event is published either
		    // way.
		    if (this != null)
		    {
			    totalTime = 0;
			    this.gameObject.SetActive(false);
		    }

		    this.endManagerBus.Publish(new BoardChannel.ElapsedEndGameTimer());
	    }

	    private void EndGameFaster()
	    {
		    if (sendEndGameFasterEvent)
		    {
			    this.endManagerBus.Publish(new BoardChannel.Elapsed20SecondsTimer());
		    }
	    }
	    
	    private void SetSecondsToCount(int seconds)
	    {
		    totalTime = seconds;
		    remainingSeconds = totalTime;	
	    }
	    
	    private void UpdateEndGameTimerText()
	    {
		    // Example: 75 s shows "1:15" with the minutes label; 5 s shows "0:05" with the seconds
		    // label.
		    int minutes = remainingSeconds / 60;
		    int seconds = remainingSeconds % 60;
		    endGameTimerText.text = minutes + ":" + seconds.ToString("00");

		    if (timeUnitText != null)
		    {
			    if (minutes > 0)
			    {
				    timeUnitText.text = Language.Get("END_GAME_TIMER_MINUTES");
			    }
			    else
			    {
				    timeUnitText.text = Language.Get("END_GAME_TIMER_SECONDS");
			    }
		    }
	    }

	    /// <summary>
	    /// Killing without completion means neither the early nor the elapsed event fires for a
	    /// stopped game.
	    /// </summary>
	    private void FinishTimer()
	    {
		    if (this != null)
		    {
			    totalTime = 0;
			    remainingSeconds = 0;
			    this.gameObject.SetActive(false);
			    internalTween.Kill(false);
		    }

		    EventBus.Instance.RemoveAllListeners(this);
	    }
	    
	    private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	    {
		    // Exceptions are logged instead of propagating into the global bus during game stop.
		    try
		    {
			    FinishTimer();
		    }
		    catch (System.Exception ex)
		    {
			    Debug.LogException(ex);
		    }
	    }
	    
	    private void AtPauseGame(GameChannel.PauseGame e)
	    {
		    this.internalTween.Pause();
	    }
	    
	    private void AtResumeGame(GameChannel.ResumeGame e)
	    {
		    this.internalTween.Play();
	    }
	}
}
