using UnityEngine;

/// <summary>
/// The game's own wait: in game time (Time.time) or, with realtime set, in real time
/// (Time.realtimeSinceStartup). Like Unity's, the wait starts when it is yielded, so one instance can be
/// yielded again and again.
/// </summary>
public class WaitForSeconds : CustomYieldInstruction
{
	readonly float seconds;
	readonly bool realtime;
	float endTime;
	bool waiting;

	public WaitForSeconds(float seconds) : this(seconds, false)
	{
	}

	public WaitForSeconds(float seconds, bool realtime)
	{
		this.seconds = seconds;
		this.realtime = realtime;
	}

	float Now
	{
		get { return realtime ? Time.realtimeSinceStartup : Time.time; }
	}

	public override bool keepWaiting
	{
		get
		{
			if (!waiting)
			{
				endTime = Now + seconds;
			}
			waiting = Now < endTime;
			return waiting;
		}
	}
}
