/*
 * Watches board and game events to measure how long the local player goes without acting, and
 * publishes a hint animation request once that idle time passes a threshold. SetBoardViewModel
 * must run first: it stores the board view model and its event bus, subscribes handlers on that
 * bus and on the global EventBus, and asks for split-test values that can override the wait times.
 * A game start enables the timer, most board actions restart it, and drags, pauses and auto-win
 * stop it and clear isEnabled. Each second ManageTimePassed compares elapsed seconds with the
 * first-hint or repeat threshold, picked by whether the strategy's hint is a Magic hint, and
 * SendEventToAnimateHint resets the clock after each hint.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using HintPowerUp;
using AlraVex;
using Jalbelio.SplitTests;


public class AutoHint : MHMonoBehaviour
{
	private SolitaireBoardKlondikeVM boardViewModel;

	private IEventBus solitaireBoardBus;

	/// <summary>
	/// Seconds since timeWhenStarted, refreshed on each tick; set to -1 whenever the clock is reset
	/// or a hint is sent, and exposed by GetSecondsPassed.
	/// </summary>
	private int timePassed = 0;

	/// <summary>
	/// Unix timestamp in seconds that the idle interval counts from.
	/// </summary>
	private int timeWhenStarted;

	/// <summary>
	/// False until the first hint of an idle stretch is sent, and it selects which threshold
	/// applies; every StartCountingTime call on an enabled instance clears it, even a stopping
	/// call.
	/// </summary>
	public bool afterFirstTime;

	/// <summary>
	/// Seconds to wait before the first hint when a regular move exists; the next field is the
	/// interval between later hints, and the two noMoves fields are their counterparts for Magic
	/// hints.
	/// </summary>
	public int availableMovesFirstTime = 6;

	public int availableMovesSecondTime = 10;

	public int noMovesFirstTime = 10;

	public int noMovesSecondTime = 10;

	#region FLAGS
	/// <summary>
	/// StartCountingTime does nothing while this is false, so handlers that enable the timer set it
	/// before calling.
	/// </summary>
	private bool isEnabled;

	/// <summary>
	/// Cleared by PauseAutoHint so board-action handlers ignore events until ResumeAutoHint.
	/// </summary>
	private bool boardListenersActive = true;
	#endregion


	/// <summary>
	/// Must be called before any handler fires, since handlers dereference boardViewModel and
	/// solitaireBoardBus.
	/// </summary>
	public void SetBoardViewModel(SolitaireBoardKlondikeVM viewModel)
	{
		this.Log ("AutoHint", "enabled for player " + viewModel.getModel().player.ToString());
		boardViewModel = viewModel;
		solitaireBoardBus = boardViewModel.getModel().myBus;

		AddListeners();
		RequestValuesForSplitTests();
	}


	#region LISTENERS
	private void AddListeners()
	{
		solitaireBoardBus.AddListener<BoardChannel.MovingPileStartDrag>(this, AtMovingPileStartDrag);
		solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
		solitaireBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
		solitaireBoardBus.AddListener<BoardChannel.UndoActionEvent>(this, AtUndoAction);
		solitaireBoardBus.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);
		solitaireBoardBus.AddListener<BoardChannel.MagicActionEvent>(this, AtMagicAction);
		solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
		solitaireBoardBus.AddListener<AutoHintChannel.PauseAutoHint>(this, AtPauseAutoHint);
		solitaireBoardBus.AddListener<AutoHintChannel.ResumeAutoHint> (this, AtResumeAutoHint);

		IEventBus bus = EventBus.Instance;
		bus.AddListener<Jalbelio.Events.XPromoChannel.XPromoClosed> (this, AtXPromoClosed);
		bus.AddListener<ShopChannel.ShopModalFinished> (this, AtModalFinished);
		bus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
		bus.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
		bus.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
		bus.AddListener<GameChannel.BeforeStopGame>(this, AtStopGame);
		bus.AddListener<GameChannel.StartGame>(this, AtStartGame);
		bus.AddListener<Jalbelio.VersusSolitaire.GameVersusChannel.StartGame> (this, AtStartGameVersus);
	}

	private void RequestValuesForSplitTests()
	{
		SplitTestsManager splitTestsManager = null;
		// Each provider response that has data overwrites the thresholds; the repeat value is
		// written to both second-time fields, and the strings "6" and "10" are the fallbacks
		// passed to GetValueFor. Without a manager or data the inspector values stay.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>> (this, delegate(StickyChannel.ProviderRequestAsync<SplitTestsManager> ev) {
			splitTestsManager = ev.instance;
			if (splitTestsManager != null && splitTestsManager.HasData()) {
				availableMovesFirstTime = splitTestsManager.GetCurrentData().GetValueFor("auto_hint_available_moves_time", "6").AsInt;	
				noMovesFirstTime = splitTestsManager.GetCurrentData().GetValueFor("auto_hint_no_moves_time", "10").AsInt;	
				availableMovesSecondTime = noMovesSecondTime = splitTestsManager.GetCurrentData().GetValueFor("auto_hint_repeat_time", "10").AsInt;	
			}
		});
	}
	#endregion


	#region TIME MANAGING
	private void StartCountingTime(bool shouldStart = true)
	{
		if(!isEnabled)
			return;
		
		afterFirstTime = false;
		// -1 marks a freshly reset clock.
		if(timePassed > 0) {
			CancelInvoke ("ManageTimePassed");	
		}
		timePassed = -1;		
		if(shouldStart) {
			// A zero delay with a one-second repeat runs ManageTimePassed immediately and then
			// every second.
			InvokeRepeating ("ManageTimePassed", 0, 1);
			timeWhenStarted = DateTimeUtil.GetUnixTimestamp ();
		} else {
			CancelInvoke ("ManageTimePassed");
		}
	}

	public int GetSecondsPassed()
	{
		return timePassed;
	}

	private void ManageTimePassed()
	{
		//	how long user passed not making a move
		timePassed = DateTimeUtil.GetUnixTimestamp() - timeWhenStarted;

		//	first time
		int timeToWait = availableMovesFirstTime;
		int timePerRound = availableMovesSecondTime;
		// These early returns use the available-move thresholds before the hint is fetched, so a
		// Magic threshold smaller than its available-move counterpart cannot fire earlier. With
		// defaults, a regular move is hinted at 6 seconds, while a Magic hint waits until 10.
		if (!afterFirstTime) {
			//	i wait to show the first hint
			if (timePassed < timeToWait)
				return;
		} else {
			//	second time: shows a hint each XXX seconds
			if (timePassed < timePerRound)
				return;
		}

		//	tries to get hint
		Hint nextHint = GetNextAvailableMoves();
		// With no hint nothing is sent and the timer keeps running, so the next tick tries again.
		if (nextHint == null)
			return;

		//	if there's no available moves
		if(nextHint.GetHintType() == HintType.Magic) {
			timeToWait = noMovesFirstTime;
			timePerRound = noMovesSecondTime;
		}	else {
			//	if there's a move
			timeToWait = availableMovesFirstTime;
			timePerRound = availableMovesSecondTime;
		}

		//	if there's no hint, i don't sent anything to animate, but the timer still runs
		//	first time
		if (!afterFirstTime) {
			//	did we pass the time?
			if (timePassed >= timeToWait) {
				SendEventToAnimateHint(nextHint);
				afterFirstTime = true;
			}

		} else {
			//	second time: shows a hint each XXX seconds
			if (timePassed >= timePerRound) {
				SendEventToAnimateHint(nextHint);
			}
		}
	}

	/// <summary>
	/// Resetting the clock here makes the repeat interval count from this hint. The analytics event
	/// goes out only for the first hint, because the caller sets afterFirstTime only after this
	/// returns.
	/// </summary>
	private void SendEventToAnimateHint(Hint nextHint)
	{
		this.Log ("AutoHint", " hint type is " + nextHint.GetHintType());
		this.Log ("AutoHint", " time passed is " + timePassed);

		timePassed = -1;
		timeWhenStarted = DateTimeUtil.GetUnixTimestamp();

		//	in the first time, i send an event for analytics to count it as a loading hint
		if(!afterFirstTime) {
			this.Log ("AutoHint", "----- auto hint event should be sent to analytics");
			solitaireBoardBus.Publish (new BoardChannel.AutoHintActionEvent ());
		}
		solitaireBoardBus.Publish (new BoardChannel.HintAnimationRequestEvent(nextHint, false));
		this.Log ("AutoHint", "----- auto hint create animation ");
	}
	#endregion


	/// <summary>
	/// Returns null when any link from the view model to the hint strategy is missing.
	/// </summary>
	private Hint GetNextAvailableMoves()
	{
		if(boardViewModel == null || boardViewModel.getModel () == null || boardViewModel.getModel ().player == null || boardViewModel.getModel ().player.managers.hintStrategy == null) {
			return null;
		}

		return 	boardViewModel.getModel().player.managers.hintStrategy.getAvailableHint();
	}



	#region HANDLE EVENTS
	private void AtStartGame(GameChannel.StartGame e)
	{
		this.Log ("AutoHint", "--- AtStartGame on auto hint");
		//	the completed case is treated by the no moves case
		//		so, we do have a function connected in the event, but the effects are the same
		boardViewModel.getModel().endGameManagerBus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);

		// Enabled before StartCountingTime, which would otherwise return early.
		isEnabled = true;
		StartCountingTime (true);
	}

	private void AtStartGameVersus(Jalbelio.VersusSolitaire.GameVersusChannel.StartGame e)
	{
		this.Log ("AutoHint", "--- AtStartGame on auto hint");
		//	the completed case is treated by the no moves case
		//		so, we do have a function connected in the event, but the effects are the same
		boardViewModel.getModel().endGameManagerBus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);

		isEnabled = true;
		StartCountingTime (true);
	}

	private void AtMovingPileStartDrag(BoardChannel.MovingPileStartDrag dragStartEvent)
	{
		if (!boardListenersActive)
			return;

		this.Log ("AutoHint", "--- AtMovingPileStartDrag on auto hint");
		// Stopping must happen before disabling, since StartCountingTime returns early once
		// isEnabled is false.
		StartCountingTime (false);
		isEnabled = false;
	}

	private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile moveCardsEvent)
	{
		if (!boardListenersActive)
			return;

		//	if it's rollback
		if (moveCardsEvent.isRollback) {
			isEnabled = true;
			StartCountingTime (true);
		}	
	}

	private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination reachedEvent)
	{
		if (!boardListenersActive)
			return;

		//	if we are in the initial deal
		if (!boardViewModel.getModel().dealWasDone) {
			return;
		}

		this.Log ("AutoHint", "--- AtAfterCardsReachedDestination on auto hint");
		isEnabled = true;
		StartCountingTime (true);
	}

	private void AtUndoAction(BoardChannel.UndoActionEvent e)
	{
		if (!boardListenersActive)
			return;

		this.Log ("AutoHint", "--- AtUndoAction on auto hint");
		// Undo, hint, magic, shop modal and cross-promo closing restart the timer only if it is
		// already enabled, as they leave isEnabled unchanged.
		StartCountingTime (true);
	}

	private void AtHintAction(BoardChannel.HintActionEvent actionEvent)
	{
		if (!boardListenersActive)
			return;

		this.Log ("AutoHint", "--- AtHintAction on auto hint");
		StartCountingTime (true);	
	}

	private void AtMagicAction(BoardChannel.MagicActionEvent actionEv)
	{
		if (!boardListenersActive)
			return;
		
		this.Log ("AutoHint", "--- AtMagicAction on auto hint");
		StartCountingTime (true);
	}

	private void AtAutoWin(BoardChannel.AutoWin e)
	{
		this.Log ("AutoHint", "--- AtPauseGame on auto hint");

		// Auto-win stops the timer regardless of boardListenersActive.
		StartCountingTime(false);
		isEnabled = false;
	}

	private void AtModalFinished(ShopChannel.ShopModalFinished e)
	{
		this.Log ("AutoHint", "--- AtModalFinished on auto hint");
		StartCountingTime(true);
	}

	private void AtXPromoClosed(Jalbelio.Events.XPromoChannel.XPromoClosed e)
	{
		this.Log ("AutoHint", "--- AtXPromoClosed on auto hint");
		StartCountingTime (true);
	}

	private void OnUserGotStuck(BoardChannel.UserGotStuck e)
	{
		// Only the local player's stuck event restarts the timer.
		if (e.user.isLocalPlayer) {
			this.Log ("AutoHint", "--- OnUserGotStuck on auto hint");
			StartCountingTime(true);	
		}
	}

	public void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
	{
		//	cancel time
		StartCountingTime(false);
		// Unsubscribes from both buses; isEnabled is left as it was.
		RemoveListeners ();
	}

	private void AtPauseGame(GameChannel.PauseGame e)
	{
		this.Log ("AutoHint", "--- AtPauseGame on auto hint");
		//	cancel time
		StartCountingTime(false);
		isEnabled = false;
	}

	private void AtResumeGame(GameChannel.ResumeGame e)
	{
		this.Log ("AutoHint", "--- AtResumeGame on auto hint");
		isEnabled = true;
		StartCountingTime (true);
	}

	private void AtPauseAutoHint(AutoHintChannel.PauseAutoHint e)
	{
		StartCountingTime(false);
		isEnabled = false;
		// Also mutes the board-action handlers, so drags, moves and undos cannot restart the timer
		// while paused.
		boardListenersActive = false;
	}

	private void AtResumeAutoHint(AutoHintChannel.ResumeAutoHint e)
	{
		boardListenersActive = true;
		isEnabled = true;
		StartCountingTime (true);
	}
		
	private void AtStopGame(GameChannel.BeforeStopGame e)
	{
		try
		{
			//	cancel time
			StartCountingTime(false);
			isEnabled = false;
			RemoveListeners ();
		}
		catch(System.Exception ex)
		{
			// Any exception while stopping is logged instead of propagating to the publisher.
			Debug.LogException(ex);
		}	
	}
	#endregion



	#region REMOVER
	private void RemoveListeners()
	{
		// Removes every listener this instance registered on either bus, including the split-test
		// delegate on EventBus.Instance.
		solitaireBoardBus.RemoveAllListeners (this);
		EventBus.Instance.RemoveAllListeners (this);
	}
	#endregion
}
