/*
 * Shows and toggles the sound-effects setting with a pair of on/off graphics and a localized
 * label. Start waits for the SoundManager provider and applies the saved setting without a
 * tracking event. Clicks go through a throttled Toggle, which calls TurnOn or TurnOff to swap the
 * graphics, publish a tracking event on the component's bus and publish the new setting on the
 * global bus. The pointer handlers drive the SelectableStateGraphic states of both graphics
 * directly.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 108,114

public class SimpleVolumeButton : MHMonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler 
{
	public GameObject soundOnGO;
	public GameObject soundOffGO;
	public Text text;

	/// <summary>
	/// Mirrors the last applied state; Toggle reads it to choose the opposite one.
	/// </summary>
	private bool isOn;

	/// <summary>
	/// Created on the first click and reused afterwards, so throttling state carries across clicks.
	/// </summary>
	private ThrottleCallback callback = null;

	void Start()
	{
		base.Start();

		// The initial state comes from the saved setting and is applied with tracking off, so only
		// user clicks send SoundButtonPressed.
		eventBus.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<SoundManager>>(this, (e) =>{
			bool hasSound = e.instance.GetSoundEffectsSetting();
			
			isOn = hasSound;
			
			if(hasSound)
				TurnOn(false);
			else
				TurnOff(false);
		});
	}
	
	protected void TurnOn(bool sendTrackingEvent = true)
	{
		soundOnGO.SetActive(true);
		soundOffGO.SetActive(false);
		
		text.text = Language.Get("SOUND_ON");

		if(sendTrackingEvent)
		{
			eventBus.Publish(new VolumeEventChannel.SoundButtonPressed(VolumeEventChannel.SoundButtonAction.soundOn));
		}

		// The setting goes to the global EventBus.Instance, while tracking uses the component's
		// eventBus; it is also published on the initial apply, re-sending the value just read.
		EventBus.Instance.Publish<SoundChannel.SetSoundEffectsSetting>( new SoundChannel.SetSoundEffectsSetting(true));
		isOn = true;
	}
	
	protected void TurnOff(bool sendTrackingEvent = true)
	{
		soundOnGO.SetActive(false);
		soundOffGO.SetActive(true);
		
		text.text = Language.Get("SOUND_OFF");
		
		if(sendTrackingEvent)
		{
			eventBus.Publish(new VolumeEventChannel.SoundButtonPressed(VolumeEventChannel.SoundButtonAction.soundOff));
		}

		EventBus.Instance.Publish<SoundChannel.SetSoundEffectsSetting>( new SoundChannel.SetSoundEffectsSetting(false));
		isOn = false;
	}
	
	protected void Toggle()
	{
		if(isOn)
		{
			TurnOff();
		}
		else
		{
			TurnOn();
		}
	}

	public void OnPointerClick(PointerEventData e)
	{
		if(callback == null)
		{
			// The 0.5 throttle time is set once at creation; clicks call Trigger rather than
			// calling Toggle directly.
			callback = new ThrottleCallback(Toggle, "SImpleVolumeButtonToggle");
			callback.throttleTime = 0.5f;
		}

		callback.Trigger();
	}

	public void OnPointerEnter(PointerEventData e)
	{
		SelectableStateGraphic ssg = soundOnGO.GetComponent<SelectableStateGraphic>();
		
		// Hover never replaces the Pressed state, so a held button keeps its pressed look; both
		// graphics are updated whichever one is active.
		if (ssg != null && ssg.currentState != SelectableStateGraphic.SelectionState.Pressed) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Highlighted);
		}

		ssg = soundOffGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null && ssg.currentState != SelectableStateGraphic.SelectionState.Pressed) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Highlighted);
		}

	}
	
	public void OnPointerExit(PointerEventData e)
	{
		SelectableStateGraphic ssg = soundOnGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null && ssg.currentState != SelectableStateGraphic.SelectionState.Pressed) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Normal);
		}

		ssg = soundOffGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null && ssg.currentState != SelectableStateGraphic.SelectionState.Pressed) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Normal);
		}
	}

	public void OnPointerDown(PointerEventData e)
	{
		SelectableStateGraphic ssg = soundOnGO.GetComponent<SelectableStateGraphic>();
		
		// Press and release set the state unconditionally, overriding any highlight from hovering.
		if (ssg != null) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Pressed);
		}

		ssg = soundOffGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Pressed);
		}
	}

	public void OnPointerUp(PointerEventData e)
	{
		SelectableStateGraphic ssg = soundOnGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Normal);
		}

		ssg = soundOffGO.GetComponent<SelectableStateGraphic>();
		
		if (ssg != null) 
		{
			ssg.DoTransition (SelectableStateGraphic.SelectionState.Normal);
		}
	}
}
