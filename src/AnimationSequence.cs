using System.Collections;
using UnityEngine;

/// <summary>
/// Tweens that play one after another as one animation of a kind (type), run by the
/// AnimationSequenceController.
/// </summary>
public class AnimationSequence : MonoBehaviour
{
	public AnimationSequenceType type;
	public Tween[] tweens;

	public bool IsPlaying { get; private set; }

	public void Play()
	{
		StopAllCoroutines();
		StartCoroutine(IE_Play());
	}

	IEnumerator IE_Play()
	{
		IsPlaying = true;
		foreach (Tween tween in tweens)
		{
			tween.PlayForwardFromStart();
			while (tween.isRunning)
			{
				yield return null;
			}
		}
		IsPlaying = false;
	}

	// Stops and rewinds the tweens without setting their values.
	public void ResetTweens()
	{
		StopAllCoroutines();
		IsPlaying = false;
		foreach (Tween tween in tweens)
		{
			tween.Reset();
		}
	}

	public void ResetToStart()
	{
		ResetTweens();
		foreach (Tween tween in tweens)
		{
			tween.ResetToStart();
		}
	}

	public void ResetToEnd()
	{
		ResetTweens();
		foreach (Tween tween in tweens)
		{
			tween.ResetToEnd();
		}
	}
}
