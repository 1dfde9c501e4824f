/*
 * Counts a whole number of seconds down in real time, so time scale does not slow it, redrawing
 * the label each frame and calling onExpire once at zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown in real time, shown in label ("01:02:03", or "02:03" without hours); calls onExpire at zero.
/// </summary>
public class Timer : MonoBehaviour
{
	public Text label;

	int seconds;
	float endTime;
	bool running;
	bool showHours;
	Action onExpire;

	public void Init(int seconds, Text label = null, bool start = false, Action onExpire = null, bool showHours = true)
	{
		this.seconds = seconds;
		if (label != null)
		{
			this.label = label;
		}
		this.onExpire = onExpire;
		this.showHours = showHours;
		running = false;
		Show(seconds);
		if (start)
		{
			StartTimer();
		}
	}

	public void StartTimer()
	{
		// The end is fixed only here, so after Init without start the label shows the full time
		// until StartTimer runs.
		endTime = Time.realtimeSinceStartup + seconds;
		running = true;
	}

	void Update()
	{
		if (!running)
		{
			return;
		}
		// Rounding up shows 1 for the last partial second, e.g. 0.2 left shows 1.
		int left = Mathf.CeilToInt(endTime - Time.realtimeSinceStartup);
		Show(left);
		if (left <= 0)
		{
			running = false;
			if (onExpire != null)
			{
				onExpire();
			}
		}
	}

	void Show(int left)
	{
		label.text = Functions.FormatToTime(left, showHours, false, true);
	}
}
