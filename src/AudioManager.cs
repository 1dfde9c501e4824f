using System.Collections;
using UnityEngine;

/// <summary>
/// Plays AudioItems: effects on one source, music on another, and a separate effect channel that can be stopped
/// (looping effects use it too). The sound and music options silence effects and music.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	public enum SourceType
	{
		music,
		effects,
		separate
	}

	public AudioSource musicSource;
	public AudioSource effectsSource;
	public AudioSource separateSource;

	private Coroutine fadeCoroutine;

	public void PlayEffect(AudioItem item, bool loop = false, float volume = 1f)
	{
		if (!CanPlay(item, false))
			return;

		if (loop)
			PlayOn(separateSource, item, true, volume);
		else
			effectsSource.PlayOneShot(item.clip, item.volume * volume);
	}

	public void PlayEffectDelayed(AudioItem item, float delay)
	{
		StartCoroutine(IE_PlayEffectDelayed(item, delay));
	}

	public void PlayEffectSeparate(AudioItem item)
	{
		if (CanPlay(item, false))
			PlayOn(separateSource, item, false, 1f);
	}

	public void StopEffectSeparate()
	{
		separateSource.Stop();
	}

	/// <summary>
	/// The track already playing is left running, so screens that start the same music do not restart it.
	/// </summary>
	public void PlayMusic(AudioItem item)
	{
		if (!CanPlay(item, true) || (musicSource.isPlaying && musicSource.clip == item.clip))
			return;

		PlayOn(musicSource, item, true, 1f);
	}

	public void StopMusic()
	{
		musicSource.Stop();
	}

	public void Pause()
	{
		AudioListener.pause = true;
	}

	public void Resume()
	{
		AudioListener.pause = false;
	}

	public void FadeSource(SourceType type, float targetVolume, float duration)
	{
		if (fadeCoroutine != null)
			StopCoroutine(fadeCoroutine);

		AudioSource source = type == SourceType.music ? musicSource : type == SourceType.effects ? effectsSource : separateSource;
		fadeCoroutine = StartCoroutine(IE_Fade(source, targetVolume, duration));
	}

	private bool CanPlay(AudioItem item, bool music)
	{
		GameSettings gs = Singleton<GameSettings>.Instance;
		bool on = gs == null || (music ? gs.saveData.options.music : gs.saveData.options.sound);
		return on && item != null && item.clip != null;
	}

	private void PlayOn(AudioSource source, AudioItem item, bool loop, float volume)
	{
		source.Stop();
		source.clip = item.clip;
		source.loop = loop;
		source.volume = item.volume * volume;
		source.Play();
	}

	private IEnumerator IE_PlayEffectDelayed(AudioItem item, float delay)
	{
		yield return new WaitForSeconds(delay, true);
		PlayEffect(item);
	}

	private IEnumerator IE_Fade(AudioSource source, float targetVolume, float duration)
	{
		float from = source.volume;

		for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
		{
			source.volume = Mathf.Lerp(from, targetVolume, t / duration);
			yield return null;
		}

		source.volume = targetVolume;
		fadeCoroutine = null;
	}
}
