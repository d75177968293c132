using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Navigation;
using Jalbelio.Base;

public class VolumeButton : MHMonoBehaviour {
	private const float AUTO_CLOSE_TIMER = 5f;
	SoundManager sm = null;
	AndroidJavaClass androidClass;
	private Animator turnOnAnimator;

	public bool autoHide = true;

	// Use this for initialization
	void Start () {
		base.Start ();
		//Fixes a problem when this is started off by core java land making it so the Unity<->Java calls work
		AndroidJNI.AttachCurrentThread();

		androidClass = new AndroidJavaClass("com.jalbelio.solitaire.UnityBridge");
		Logger.Warn (androidClass.ToString());
		GameObject toggle = transform.Find ("Toggle").gameObject;
		turnOnAnimator = toggle.GetComponent<Animator> ();
		// InitState plays turnOnAnimator, so the animator is looked up before the listeners are
		// added.
		AddListeners ();
	}

	void AddListeners()
	{
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(this, AtSoundManager);
		EventBus.Instance.AddListener<DebugChannel.ShowVolumeButton>(this, AtDebugAction);
	}

	void AtSoundManager(StickyChannel.ProviderRequestAsync<SoundManager> ev)
	{
		sm = ev.instance;

		InitState();
	}

	private void InitState()
	{
		bool soundOn = sm.GetSoundEffectsSetting();
		
		// Both branches pass instant animation, so restoring the saved setting publishes no
		// SoundButtonPressed and starts no auto-hide timer.
		if(soundOn)//play sound
		{
			TurnOn(true);
		}
		else//no sound
		{
			TurnOff(true);
		}
	}

	public void ShowVolumeButton(string message)
	{
		EventBus.Instance.Publish<VolumeEventChannel.SoundButtonOpened>(new VolumeEventChannel.SoundButtonOpened());
		
		//Logging the debug pressing of the volume key
		this.Log("VolumeButton", "Android Volume key pressed " + message);
		//Logging that its showing the volume button
		this.Log("VolumeButton", "Showing volume button");

		Animator thisAnim = gameObject.GetComponent<Animator>();
		thisAnim.Play ("VolumeSlideIN");

		if (autoHide) {
			// Cancelling first leaves a single pending hide, so each show restarts the full 5
			// second countdown.
			CancelInvoke("HideVolumeButton");
			Invoke("HideVolumeButton", AUTO_CLOSE_TIMER);
		}
	}

	private void HideVolumeButton()
	{
		Animator thisAnim = gameObject.GetComponent<Animator>();
		thisAnim.Play ("VolumeSlideOUT");
	}
	
	public void TurnOn(bool instantAnimation)
	{
		if (instantAnimation) {
			// Runs the toggle animation twentyfold faster so the restored state shows almost at
			// once.
			turnOnAnimator.speed = 20;
		}
		turnOnAnimator.Play ("OFFtoON");
		EventBus.Instance.Publish (new SoundChannel.SetSoundEffectsSetting(true));

		//Log the system volume
		float vol = AudioListener.volume;
		this.Log("VolumeButton", "VolumeButton + system volume = " + vol);
		
		// The setting is published either way; only a non-instant press restarts the hide timer
		// and announces the change.
		if (!instantAnimation) {
			//logic to determine if we need to close the volumeButton
			if (autoHide) {
				CancelInvoke ("HideVolumeButton");
				Invoke ("HideVolumeButton", AUTO_CLOSE_TIMER);
			}
			EventBus.Instance.Publish (new VolumeEventChannel.SoundButtonPressed (VolumeEventChannel.SoundButtonAction.soundOn));
		}
	}

	public void TurnOff(bool instantAnimation)
	{
		if (instantAnimation) {
			turnOnAnimator.speed = 20;
		}
		turnOnAnimator.Play ("ONtoOFF");
		EventBus.Instance.Publish (new SoundChannel.SetSoundEffectsSetting(false));
		if (!instantAnimation) {
			//logic to determine if we need to close the volumeButton
			if (autoHide) {
				CancelInvoke ("HideVolumeButton");
				Invoke ("HideVolumeButton", AUTO_CLOSE_TIMER);
			}
			EventBus.Instance.Publish (new VolumeEventChannel.SoundButtonPressed (VolumeEventChannel.SoundButtonAction.soundOff));
		}
	}

	void AtDebugAction (DebugChannel.ShowVolumeButton e)
	{
		ShowVolumeButton (string.Empty);
	}

}
