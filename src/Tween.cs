using UnityEngine;

/// <summary>
/// Base of the game's tweens: after delay, moves a value between its from (0) and to (1) ends over
/// duration seconds of real time, forward or back, and sets it on the target every frame.
/// </summary>
public abstract class Tween : MonoBehaviour
{
	public float duration = 1f;
	public float delay;

	float factor;
	float delayLeft;

	public bool isRunning { get; private set; }
	public bool isMovingForward { get; private set; }

	protected abstract void Apply(float factor);

	// fromStart: jump to the from end first, else go on from where the tween is.
	public void PlayForward(bool fromStart = false)
	{
		Play(true, fromStart ? 0f : factor);
	}

	// fromEnd: jump to the to end first, else go back from where the tween is.
	public void PlayReverse(bool fromEnd = false)
	{
		Play(false, fromEnd ? 1f : factor);
	}

	public void PlayForwardFromStart()
	{
		PlayForward(true);
	}

	public void PlayReverseFromEnd()
	{
		PlayReverse(true);
	}

	void Play(bool forward, float start)
	{
		factor = start;
		isMovingForward = forward;
		delayLeft = delay;
		isRunning = true;
		Apply(factor);
	}

	public void Stop()
	{
		isRunning = false;
	}

	// Back to the from end without setting the value.
	public void Reset()
	{
		isRunning = false;
		factor = 0f;
	}

	public void ResetToStart()
	{
		Reset();
		Apply(0f);
	}

	public void ResetToEnd()
	{
		isRunning = false;
		factor = 1f;
		Apply(1f);
	}

	public bool IsEnded()
	{
		return factor >= 1f;
	}

	void Update()
	{
		if (!isRunning)
		{
			return;
		}
		float dt = Time.unscaledDeltaTime;
		if (delayLeft > 0f)
		{
			delayLeft -= dt;
			return;
		}
		float step = duration > 0f ? dt / duration : 1f;
		factor = Mathf.Clamp01(factor + (isMovingForward ? step : -step));
		Apply(factor);
		if (factor == (isMovingForward ? 1f : 0f))
		{
			isRunning = false;
		}
	}
}
