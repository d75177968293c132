/*
 * Plays one-shot and looping sound effects and keeps the player's sound settings. Start adds two
 * 2D AudioSources, one for background music and one for one-shot effects, loads the effects, music
 * and master volume settings from MHPlayerPrefs, then subscribes. Settings requests arrive on the
 * shared eventBus, while clip registration, play and stop requests arrive on this object's own
 * soundBus. A clip must be registered under a name before it can be played or stopped. Looping
 * sounds get their own AudioSources, which are destroyed when stopped by name or when effects are
 * turned off.
 */
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;
using DG.Tweening;
using Jalbelio.ResourceLoading;
using System;
using Jalbelio.Events;

public class SoundManager : MHMonoBehaviour
{
    #region public vars
    /// <summary>
    /// When set, stored settings are overridden at load with both toggles on and volume 1.0, and
    /// because the setters save, these values are written back to the player prefs.
    /// </summary>
    public bool soundAlwaysOn;

    #endregion

    #region INTERFACE

    private bool _soundEffectsEnabled;
    private bool _backgroundMusicEnabled;

    #endregion

    #region private vars
    /// <summary>
    /// Registered clips by name; the dictionary is created on first registration, so every lookup
    /// checks it for null.
    /// </summary>
    private Dictionary<string, AudioClip> audioClipDictionary;

    private AudioSource backgroundMusicAudioSource;
    private AudioSource soundEffectsAudioSource;

    #endregion

    #region public vars
    /// <summary>
    /// A separate bus created per instance, so registration, play and stop requests must be
    /// published on it rather than on eventBus.
    /// </summary>
    public IEventBus soundBus = EventBus.BusFactory();

    #endregion

    #region private vars

    private readonly string soundEffetsSettingKey = "soundEffectsSettingKey";
    private readonly string backgroundMusicSettingKey = "backgroundMusicSettingKey";
    private readonly string masterVolumeSettingKey = "masterVolumeSettingKey";

    private float _masterVolume = 1.0f;
    /// <summary>
    /// Every assignment, the one at load included, writes the value to player prefs; the value
    /// scales both one-shot and looping volumes.
    /// </summary>
    private float masterVolume
	{
		get
		{
			return _masterVolume;
		}
			set
		{
			_masterVolume = value;
			MHPlayerPrefs.SetPref(PrefType.FLOAT, masterVolumeSettingKey, masterVolume);
		}
	}



	private bool defaultSoundEffectSetting = true;
    private bool defaultBackgroundMusicSetting = true;

    /// <summary>
    /// Setting false disables the effects source, stops one-shots and removes every looping source;
    /// each assignment is saved.
    /// </summary>
    private bool soundEffectsEnabled
    {
        get { return _soundEffectsEnabled; }
        set
        {
            _soundEffectsEnabled = value;
            if (soundEffectsAudioSource != null)
            {
                soundEffectsAudioSource.enabled = _soundEffectsEnabled;
            }

            if (!_soundEffectsEnabled)
            {
                StopAllSoundEffects();
            }

            MHPlayerPrefs.SetPref(PrefType.BOOL, soundEffetsSettingKey, _soundEffectsEnabled);
        }
    }
    private bool backgroundMusicEnabled
    {
        get { return _backgroundMusicEnabled; }
        set
        {
            _backgroundMusicEnabled = value;

            if (backgroundMusicAudioSource != null)
            {
                backgroundMusicAudioSource.enabled = _backgroundMusicEnabled;
            }

            MHPlayerPrefs.SetPref(PrefType.BOOL, backgroundMusicSettingKey, _backgroundMusicEnabled);
        }
    }
    #endregion


    /// <summary>
    /// Looping sources, each added as a component on this GameObject; a source stays listed until
    /// it is stopped by name or effects are disabled.
    /// </summary>
    private List<AudioSource> loopingSoundsAudioSources = new List<AudioSource>();



    #region MONOBEHAVIOUR METHODS

    void Start()
    {
        base.Start();
        Init();
    }



    #endregion
    #region BACKING METHODS

    void Init()
    {
        // Sources must exist before settings load so the setters can apply the stored enabled
        // states; with the sources still null, the setters would skip that step and both sources
        // would stay enabled.
        AddRequiredComponents();
        LoadPlayerPrefsSettings();
        AddListeners();
        eventBus.Publish(new StickyChannel.ProviderRequestAsync<SoundManager>(this));
        
    }

    private void LoadPlayerPrefsSettings()
    {
        soundEffectsEnabled = (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, soundEffetsSettingKey, defaultSoundEffectSetting);
        backgroundMusicEnabled = (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, backgroundMusicSettingKey, defaultBackgroundMusicSetting);
        // The current value of 1.0 serves as the default when no volume has been stored.
        masterVolume = (float)MHPlayerPrefs.GetPref(PrefType.FLOAT, masterVolumeSettingKey, masterVolume);
        if (soundAlwaysOn)
        {
            soundEffectsEnabled = true;
            backgroundMusicEnabled = true;
            masterVolume = 1.0f;

        }
    }

    private void AddRequiredComponents()
    {
        backgroundMusicAudioSource = Add2DAudioSource();
        backgroundMusicAudioSource.enabled = true;

        soundEffectsAudioSource = Add2DAudioSource();
        soundEffectsAudioSource.enabled = true;
    }

    private void AddListeners()
    {
        eventBus.AddListener<SoundChannel.ToggleAllSounds>(this, atToggleAllSounds);
        eventBus.AddListener<SoundChannel.ToggleBackgroundMusic>(this, atToggleBackgrounMusic);
        eventBus.AddListener<SoundChannel.ToggleSoundEffects>(this, atToggleSoundEffects);
        eventBus.AddListener<SoundChannel.SetSoundEffectsSetting>(this, atSetSoundEffectsSetting);
        eventBus.AddListener<SoundChannel.SetBackgroundMusicSetting>(this, atSetBackgroundMusicSetting);
        eventBus.AddListener<SoundChannel.SetMasterVolumeSetting>(this, atSetMasterVolumeSetting);

        soundBus.AddListener<SoundChannel.PlayAudioClip>(this, PlayAudioClip);
        soundBus.AddListener<SoundChannel.RegisterSoundClip>(this, AtRegisterSound);
        soundBus.AddListener<SoundChannel.StopAudioClip>(this, AtStopSound);
    }

    private void RemoveListeners()
    {

        eventBus.RemoveAllListeners(this);

    }

    #endregion

    #region Events

    /// <summary>
    /// Each flag flips separately, so effects on with music off becomes effects off with music on.
    /// </summary>
    void atToggleAllSounds(SoundChannel.ToggleAllSounds e)
    {
        soundEffectsEnabled = !soundEffectsEnabled;
        backgroundMusicEnabled = !backgroundMusicEnabled;
    }

    void atToggleSoundEffects(SoundChannel.ToggleSoundEffects e)
    {
        soundEffectsEnabled = !soundEffectsEnabled;

    }

    void atToggleBackgrounMusic(SoundChannel.ToggleBackgroundMusic e)
    {
        backgroundMusicEnabled = !backgroundMusicEnabled;
    }

    void atSetSoundEffectsSetting(SoundChannel.SetSoundEffectsSetting e)
	{
		soundEffectsEnabled = e.setting;
	}

	void atSetBackgroundMusicSetting(SoundChannel.SetBackgroundMusicSetting e)
	{
		backgroundMusicEnabled = e.setting;
	}

    void atSetMasterVolumeSetting(SoundChannel.SetMasterVolumeSetting e)
    {
        masterVolume = e.newValue;
    }

	public bool GetSoundEffectsSetting()
	{
		return soundEffectsEnabled;
	}

	public bool GetBackgroundMusicSetting()
	{
		return backgroundMusicEnabled;
	}

    public float GetMasterVolumeSetting()
    {
        return masterVolume;
    }

    #endregion

    #region STICKY SOUNDS

    private void AtRegisterSound(SoundChannel.RegisterSoundClip e)
    {
        // A null or empty feature name falls back to RegisterSound's SoundPlayer default.
        if (string.IsNullOrEmpty(e.featureName))
        {
            RegisterSound(e.soundName, e.path);
        }
        else
        {
            RegisterSound(e.soundName, e.path, e.featureName);
        }
    }

    /// <summary>
    /// Loads an audio clip and registers it under the given name
    /// </summary>
    /// <param name="audioClipName">Audio clip name</param>
    /// <param name="audioClipPath">Audio clip path</param>
    /// <param name="featureName">Feature name of the clip provider, SoundPlayer by default</param>
    private void RegisterSound(string audioClipName
												, string audioClipPath
												, string featureName = "SoundPlayer")
    {
        // The first registration of a name wins, so a later one with another path is ignored. A
        // clip that fails to load is not registered, so plays of that name are refused later.
        if (audioClipDictionary == null)
        {
            audioClipDictionary = new Dictionary<string, AudioClip>();
        }

        if (audioClipDictionary.ContainsKey(audioClipName))
        {
            if (enabledLogging)
            {
                Logger.Info("Sound Manager - Audio clip " + audioClipName + " already registered");
            }
            return;
        }

        AudioClip clipFound = ResourceLoader.Load<AudioClip>(new FeatureSkinElementSlugs(featureName, audioClipPath));

        if (clipFound == null)
        {
            if (enabledLogging)
            {
                Logger.Warn("Sound Manager - Audio clip " + audioClipName + " not found at " + audioClipPath);
            }
            return;
        }

        audioClipDictionary.Add(audioClipName, clipFound);
    }

    /// <summary>
    /// A non-looping request with zero delay plays at once, a non-zero delay waits in a coroutine,
    /// and a looping request ignores delay. Volumes are multiplied by masterVolume, so a request at
    /// 0.8 with master 0.5 plays at 0.4.
    /// </summary>
    private void PlayAudioClip(SoundChannel.PlayAudioClip e)
    {
        if (audioClipDictionary == null || !(audioClipDictionary.ContainsKey(e.soundName)))
        {
            if (enabledLogging)
            {
                Logger.Info("Sound Manager - Can't play " + e.soundName + ", clip not registered");
            }
            return;
        }

        if (e.loop == false)
        {
            if (e.delay == 0.0f)
            {  
                PlayOneShot(audioClipDictionary[e.soundName], e.volume);
            }
            else
            {
                PlayOneShotWithDelay(audioClipDictionary[e.soundName],e.volume, e.delay);
            }
        }
        else
        {
            PlayLoopingSound(e.soundName, e.volume);
        }
    }

    /// <summary>
    /// Skipped while effects are disabled or while any listed source holds this clip, even a
    /// stopped one, so a clip loops on at most one listed source. The first listed source that is
    /// not playing is reused, otherwise a new one is added. Volume is set once at start, so a later
    /// masterVolume change does not reach running loops.
    /// </summary>
    private void PlayLoopingSound(string soundName, float volume = 1.0f)
    {
        if (audioClipDictionary == null || !(audioClipDictionary.ContainsKey(soundName)))
        {
            if (enabledLogging)
            {
                Logger.Info("Sound Manager - Can't play " + soundName + ", clip not registered");
            }
            return;
        }

        if (!soundEffectsEnabled || IsPlayingLoopingSound(soundName))
        {
            return;
        }

        if (loopingSoundsAudioSources == null || loopingSoundsAudioSources.Count == 0)
        {
            AudioSource audioSource = Add2DAudioSource();
            audioSource.enabled = true;
            audioSource.loop = true;
            audioSource.clip = audioClipDictionary[soundName];
            audioSource.volume = masterVolume * volume;
            audioSource.Play();

            loopingSoundsAudioSources.Add(audioSource);
        }
        else
        {
            int i = -1;

            for (i = 0; i < loopingSoundsAudioSources.Count; i++)
            {
                if (loopingSoundsAudioSources[i].isPlaying == false)
                {
                    break;
                }
            }

            //No free audio source in the list
            if (i == loopingSoundsAudioSources.Count)
            {
                AudioSource audioSource = Add2DAudioSource();
                audioSource.enabled = true;
                audioSource.loop = true;
                audioSource.clip = audioClipDictionary[soundName];
                audioSource.volume = masterVolume * volume;
                audioSource.Play();

                loopingSoundsAudioSources.Add(audioSource);
            }
            else
            {
                loopingSoundsAudioSources[i].enabled = true;
                loopingSoundsAudioSources[i].loop = true;
                loopingSoundsAudioSources[i].clip = audioClipDictionary[soundName];
                loopingSoundsAudioSources[i].volume = masterVolume * volume;
                loopingSoundsAudioSources[i].Play();
            }
        }
    }

    private void AtStopSound(SoundChannel.StopAudioClip e)
    {
        StopLoopingSound(e.soundName);
    }

    /// <summary>
    /// Stops only the first playing source whose clip matches, removes it from the list and
    /// destroys that AudioSource component, not the GameObject.
    /// </summary>
    private void StopLoopingSound(string soundName)
    {
        if (audioClipDictionary == null || !(audioClipDictionary.ContainsKey(soundName)))
        {
            if (enabledLogging)
            {
                Logger.Info("Sound Manager - Can't stop " + soundName + " sound not found.");
            }
            return;
        }

        AudioSource srcToBeRemoved = null;

        for (int i = 0; i < loopingSoundsAudioSources.Count; ++i)
        {
            if (loopingSoundsAudioSources[i].isPlaying && loopingSoundsAudioSources[i].clip == audioClipDictionary[soundName])
            {
                loopingSoundsAudioSources[i].Stop();
                srcToBeRemoved = loopingSoundsAudioSources[i];
                break;
            }
        }

        if (srcToBeRemoved != null)
        {
            loopingSoundsAudioSources.Remove(srcToBeRemoved);

            GameObject.Destroy(srcToBeRemoved);
        }
    }

    #endregion

    #region SOUND PLAY AUDIO SOURCE

    private void PlayOneShotWithDelay(AudioClip clip, float volume = 1.0f, float delay = 0.0f)
    {
        StartCoroutine(PlayOneShoutWithDelayCoroutine(clip , volume, delay));
    }

    /// <summary>
    /// The effects setting is checked only when the delay ends, inside PlayOneShot, so turning
    /// effects off during the wait silences the sound.
    /// </summary>
    IEnumerator PlayOneShoutWithDelayCoroutine(AudioClip clip, float volume = 1.0f, float delay = 0.0f)
    {
        if (delay != 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        PlayOneShot(clip, volume);
    }

    /// <summary>
    /// One-shots share soundEffectsAudioSource through AudioSource.PlayOneShot, so several can
    /// overlap; they are dropped while effects are disabled.
    /// </summary>
    private void PlayOneShot(AudioClip clip, float volume = 1.0f)
    {
        if (soundEffectsAudioSource == null || !soundEffectsEnabled)
        {
            return;
        }

		if (clip != null)
		{
			if (enabledLogging)
			{
				Logger.Info("SoundManager - play \"" + clip.name + "\"");
			}
			
			soundEffectsAudioSource.PlayOneShot(clip, masterVolume * volume);
		}
		else
		{
			if (enabledLogging)
			{
				Logger.Info("SoundManager - trying to play null audio clip");
			}
		}
	}

    #endregion

    #region COMPONENTS VALIDATION AND UTILS

    /// <summary>
    /// New sources start disabled, as 2D sources with playOnAwake off; each caller enables the
    /// source it needs.
    /// </summary>
    private AudioSource Add2DAudioSource()
    {
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.enabled = false;
        audioSource.spatialBlend = 0.0f; // 0.0f => is a 2D sound source
        audioSource.playOnAwake = false;

        return audioSource;
    }

    /// <summary>
    /// Matches by clip reference alone, without checking isPlaying; the name must already be
    /// registered, since the dictionary indexer throws for an unknown key.
    /// </summary>
    private bool IsPlayingLoopingSound(string soundName)
    {

        if (loopingSoundsAudioSources == null || loopingSoundsAudioSources.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < loopingSoundsAudioSources.Count; ++i)
        {
            if (loopingSoundsAudioSources[i].clip == audioClipDictionary[soundName])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One-shots stop at once, while looping sources are destroyed after 0.1 seconds. The list is
    /// cleared immediately, so new loops cannot pick up a source that is about to be destroyed.
    /// </summary>
    private void StopAllSoundEffects()
    {
        if (soundEffectsAudioSource)
        {
            soundEffectsAudioSource.Stop();
        }

        if (loopingSoundsAudioSources != null && loopingSoundsAudioSources.Count > 0)
        {
            for (int i = 0; i < loopingSoundsAudioSources.Count; ++i)
            {
                RemoveAudioSourceWithDelay(loopingSoundsAudioSources[i]);
            }

            loopingSoundsAudioSources.Clear();
        }
    }

    private void RemoveAudioSourceWithDelay(AudioSource s)
    {
        StartCoroutine(RemoveAudioSourceWithDelayCoroutine(s, 0.1f));
    }

    IEnumerator RemoveAudioSourceWithDelayCoroutine(AudioSource s, float delay)
    {
        yield return new WaitForSeconds(delay);
        GameObject.Destroy(s);
    }

    #endregion
}
