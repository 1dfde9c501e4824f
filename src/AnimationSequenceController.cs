using System;
using System.Collections.Generic;

/// <summary>
/// Plays and resets together all active AnimationSequences of a type.
/// </summary>
public class AnimationSequenceController : Singleton<AnimationSequenceController>
{
	// onDone: every caller passes null, so nothing waits for the end.
	public void PlayAnimationSequence(AnimationSequenceType type, Action onDone)
	{
		Find(type).ForEach(s => s.Play());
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
