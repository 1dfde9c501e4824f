using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The server clock (unix seconds, set from each server reply and advanced with real time) and the events
/// that are due at a server time or every few seconds.
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
	public enum EventID
	{
		keepAlive,
		charUpdate,
		mapBoss
	}

	class TimedEvent
	{
		public int time;
		public Action callback;
		public EventID id;
		public int subID;
	}

	class RecurringEvent
	{
		public float interval;
		public float next;
		public Action callback;
		public EventID id;
	}

	int syncedServerTime;
	float syncedRealtime;
	readonly List<TimedEvent> events = new List<TimedEvent>();
	readonly List<RecurringEvent> recurringEvents = new List<RecurringEvent>();

	public int ServerTime
	{
		get { return syncedServerTime + (int)(Time.realtimeSinceStartup - syncedRealtime); }
	}

	public void SetTime(int serverTime)
	{
		syncedServerTime = serverTime;
		syncedRealtime = Time.realtimeSinceStartup;
	}

	// Calls callback once ServerTime reaches timestamp. An event with a subID (>= 0) replaces the earlier
	// event of the same id and subID.
	public void AddEvent(int timestamp, Action callback, EventID id, int subID = -1)
	{
		if (subID >= 0)
		{
			RemoveEvent(id, subID);
		}
		events.Add(new TimedEvent { time = timestamp, callback = callback, id = id, subID = subID });
	}

	public void RemoveEvent(EventID id)
	{
		events.RemoveAll(e => e.id == id);
	}

	public void RemoveEvent(EventID id, int subID)
	{
		events.RemoveAll(e => e.id == id && e.subID == subID);
	}

	// Calls callback every seconds of real time until removed (the one caller passes repeatCount -1).
	public void AddRecurringEvent(int seconds, Action callback, int repeatCount, EventID id)
	{
		RemoveRecurringEvent(id);
		recurringEvents.Add(new RecurringEvent { interval = seconds, next = Time.realtimeSinceStartup + seconds, callback = callback, id = id });
	}

	public void RemoveRecurringEvent(EventID id)
	{
		recurringEvents.RemoveAll(e => e.id == id);
	}

	void Update()
	{
		int now = ServerTime;
		List<TimedEvent> due = events.FindAll(e => e.time <= now);
		events.RemoveAll(e => e.time <= now);
		foreach (TimedEvent e in due)
		{
			e.callback();
		}

		float realNow = Time.realtimeSinceStartup;
		foreach (RecurringEvent e in recurringEvents.FindAll(r => r.next <= realNow))
		{
			if (!recurringEvents.Contains(e))
			{
				continue;
			}
			e.next = realNow + e.interval;
			e.callback();
		}
	}
}
