// Stand-in for Unity's audio: AudioSource keeps its clip, volume, loop and whether it plays (a clip of
// length L plays for L seconds of game time unless it loops); PlayOneShot keeps the clips played.
// AudioListener keeps the master volume. Nothing is heard: each clip played (Play, PlayOneShot, on an active and
// enabled source) is written to standard error (`AudioSource play ...`).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		float playStarted = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		/// <summary>The clips PlayOneShot played, in order.</summary>
		public readonly List<AudioClip> oneShots = new List<AudioClip>();

		public bool isPlaying
		{
			get
			{
				if (playStarted < 0 || clip == null || !isActiveAndEnabled) return false;
				return loop || Time.time - playStarted < clip.length;
			}
		}
		public void Play() { playStarted = Time.time; if (clip != null && isActiveAndEnabled) Played(clip); }
		public void Stop() { playStarted = -1f; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null && isActiveAndEnabled) { oneShots.Add(clip); Played(clip); } }
		static void Played(AudioClip clip) { System.Console.Error.WriteLine("AudioSource play " + clip.name); }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
