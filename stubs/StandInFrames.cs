// Helper of the stand-ins: runs an action on a later frame, through a hidden object that lives across scene loads.
// The SDK stand-ins (Facebook, Fyber, store) answer through it as an outside service would; the engine's Animator
// fires its clips' animation events through it.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class StandInFrames : MonoBehaviour
{
	static readonly List<KeyValuePair<int, Action>> due = new List<KeyValuePair<int, Action>>();
	static StandInFrames pump;

	public static void Later(Action action)
	{
		if (pump == null)
		{
			due.Clear();
			GameObject go = new GameObject("SDK stand-ins");
			DontDestroyOnLoad(go);
			pump = go.AddComponent<StandInFrames>();
		}
		due.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	void Update()
	{
		List<KeyValuePair<int, Action>> now = due.FindAll(d => d.Key < Time.frameCount);
		due.RemoveAll(d => d.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> d in now)
			d.Value();
	}
}
