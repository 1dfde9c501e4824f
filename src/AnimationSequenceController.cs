using System;
using System.Collections;
using System.Collections.Generic;

// Plays and resets together all active AnimationSequences of a type.
public class AnimationSequenceController : Singleton<AnimationSequenceController>
{
	public void PlayAnimationSequence(AnimationSequenceType type, Action onDone)
	{
		StartCoroutine(IE_Play(Find(type), onDone));
	}

	IEnumerator IE_Play(List<AnimationSequence> sequences, Action onDone)
	{
		sequences.ForEach(s => s.Play());
		while (sequences.Exists(s => s != null && s.IsPlaying))
		{
			yield return null;
		}
		if (onDone != null)
		{
			onDone();
		}
	}

	public void ResetTweens(AnimationSequenceType type)
	{
		Find(type).ForEach(s => s.ResetTweens());
	}

	public void ResetToStart(AnimationSequenceType type)
	{
		Find(type).ForEach(s => s.ResetToStart());
	}

	public void ResetToEnd(AnimationSequenceType type)
	{
		Find(type).ForEach(s => s.ResetToEnd());
	}

	static List<AnimationSequence> Find(AnimationSequenceType type)
	{
		return new List<AnimationSequence>(FindObjectsOfType<AnimationSequence>()).FindAll(s => s.type == type);
	}
}
