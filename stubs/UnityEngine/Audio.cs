// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener): no sound is made. A source counts as playing from
// Play until Stop, or until its clip's length has passed when it does not loop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; }
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float start;

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public bool isPlaying => playing && clip != null && (loop || Time.realtimeSinceStartup - start < clip.length);

		public void Play()
		{
			playing = true;
			start = Time.realtimeSinceStartup;
		}

		public void Stop() => playing = false;
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
	}
}
