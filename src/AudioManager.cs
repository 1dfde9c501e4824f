using System.Collections;
using UnityEngine;

/// <summary>
/// Plays AudioItems: effects on one source, music on another, and a separate effect channel that can be stopped.
/// The sound and music options silence effects and music.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    public enum SourceType
    {
        music
    }

    public AudioSource musicSource;
    public AudioSource effectsSource;
    public AudioSource separateSource;

    private Coroutine fadeCoroutine;

    // No caller asks for a loop.
    public void PlayEffect(AudioItem item, bool loop = false, float volume = 1f)
    {
        if (CanPlay(item, false))
            effectsSource.PlayOneShot(item.clip, item.volume * volume);
    }

    public void PlayEffectDelayed(AudioItem item, float delay)
    {
        StartCoroutine(IE_PlayEffectDelayed(item, delay));
    }

    public void PlayEffectSeparate(AudioItem item)
    {
        if (CanPlay(item, false))
            PlayOn(separateSource, item, false);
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

        PlayOn(musicSource, item, true);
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

        fadeCoroutine = StartCoroutine(IE_Fade(musicSource, targetVolume, duration));
    }

    private bool CanPlay(AudioItem item, bool music)
    {
        GameSettings gs = Singleton<GameSettings>.Instance;
        bool on = gs == null || (music ? gs.saveData.options.music : gs.saveData.options.sound);
        return on && item != null && item.clip != null;
    }

    private void PlayOn(AudioSource source, AudioItem item, bool loop)
    {
        source.Stop();
        source.clip = item.clip;
        source.loop = loop;
        source.volume = item.volume;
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
