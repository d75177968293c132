/*
 * Drives the light-bulb hint button. AttachToBoardBus finds the bulb and rays images and wraps a
 * HintActionEvent publish on the board bus in a ThrottleCallback that clicks trigger. It also
 * reads split-test settings and subscribes to hint-state and auto-win events. Each hint state sets
 * whether the button is interactable, which bulb sprite shows and whether rays show. The button
 * unsubscribes on game stop or auto win.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.SplitTests;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HintButton : MHMonoBehaviour, IPointerClickHandler
{
	public bool lighted;
	public Sprite bulbActive;
	public Sprite bulbInactive;

	private IEventBus boardBus;

	protected Image ImageLightBulb;
	protected Image ImageRays;

	private ThrottleCallback clickEvent;
	protected Button button;

	protected bool isHintAvailable = true;
	protected bool isAlwaysHighlighted = true;

	[HideInInspector]
	public bool defaultHighlightState = true;

	public virtual void AttachToBoardBus(IEventBus bus)
	{
		boardBus = bus;

		var imageButton = gameObject.transform.FindChild("ImageLightBulb");
		if (imageButton != null)
		{
			ImageLightBulb = imageButton.GetComponent<Image>();
		}

		imageButton = gameObject.transform.FindChild("ImageRays");
		if (imageButton != null)
		{
			ImageRays = imageButton.GetComponent<Image>();
		}

		button = gameObject.GetComponent<Button>();

		clickEvent = new ThrottleCallback(() => 
		{
			boardBus.Publish(new BoardChannel.HintActionEvent());
		}, "HintButton");
		clickEvent.debug = true;

		RequestValuesForSplitTests();
		AddListeners();
	}

	private void RequestValuesForSplitTests()
	{
		SplitTestsManager stm = null;
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, (ev) =>
		{
			stm = ev.instance;
			if (stm != null && stm.HasData())
			{
				this.isHintAvailable = stm.GetCurrentData().GetValueFor("hint_button_available", "TRUE").AsBool;
				this.isAlwaysHighlighted = stm.GetCurrentData().GetValueFor("hint_button_always_highlighted", defaultHighlightState ? "TRUE" : "FALSE").AsBool;
			}
		});

		// This runs right after the listener is added, so it uses the split-test value only if
		// that listener has already been called; otherwise the default true keeps the button
		// shown.
		gameObject.SetActive(this.isHintAvailable);

		if (isAlwaysHighlighted)
			AtHintState(new BoardChannel.HintStateEvent(HintPowerUp.HintState.Lighted));
	}

	private void AddListeners()
	{
		boardBus.AddListener<BoardChannel.HintStateEvent>(this, AtHintState);
		boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
		EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
	}

	private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	{
		try
		{
			EventBus.Instance.RemoveAllListeners(this);
			boardBus.RemoveAllListeners(this);
			boardBus = null;
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	protected virtual void AtHintState(BoardChannel.HintStateEvent stateEvent)
	{
		// Unity's equality makes this true once the object has been destroyed.
		if (gameObject == null)
			return;

		if (stateEvent.state == HintPowerUp.HintState.Lighted)
		{
			lighted = true;
		}
		else
		{
			lighted = false;
		}

		// With isAlwaysHighlighted the button stays lit and clickable whatever state arrives,
		// including the Disabled state sent on auto win.
		if (isAlwaysHighlighted)
			lighted = true;

		if (button != null && button.IsActive())
			button.interactable = lighted;

		if (ImageLightBulb != null)
			ImageLightBulb.sprite = lighted ? bulbActive : bulbInactive;

		if (ImageRays != null)
			ImageRays.enabled = lighted;
	}

	private void AtAutoWin(BoardChannel.AutoWin e)
	{
		AtHintState(new BoardChannel.HintStateEvent(HintPowerUp.HintState.Disabled));
		try
		{
			EventBus.Instance.RemoveAllListeners(this);
			boardBus.RemoveAllListeners(this);
			boardBus = null;
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void OnPointerClick(PointerEventData e)
	{
		// Clicks are ignored while the button is shown but not interactable. Before
		// AttachToBoardBus runs, clickEvent is null and nothing is published.
		if (button != null && button.IsActive() && !button.interactable)
			return;

		if (clickEvent != null)
			clickEvent.Trigger();
	}
}
