// The host's handle on the engine stand-in (not Unity API): runs frames in Unity's order, loads
// scenes through the host's builder at the end of a frame, and keeps prefab assets.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float FrameTime = 1f / 30f;
		public static string[] SceneNames = new string[0];
		public static Action<string, int> SceneBuilder;
		public static Action<string> Log = Console.WriteLine;
		public static bool QuitRequested;

		internal static int hold, tick;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static readonly List<(string name, int index, bool additive, AsyncOperation op)> loads = new List<(string, int, bool, AsyncOperation)>();
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

		public static void Frame()
		{
			WWW.Settle();
			Time.Advance(FrameTime);
			Input.NextFrame();
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.isOn && !b.started)
				{
					b.started = true;
					b.Send(MonoMessage.Start);
				}
			// Fixed steps only resume coroutines waiting on WaitForFixedUpdate; unlike Unity, no
			// FixedUpdate message is sent before them.
			while (Time.fixedNow + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedNow += Time.fixedDeltaTime;
				Resume(2);
			}
			Each(MonoMessage.Update);
			Resume(0);
			Each(MonoMessage.LateUpdate);
			Resume(1);
			// Queued destroys run after the end-of-frame coroutines, where Unity destroys before
			// rendering and so before WaitForEndOfFrame resumes.
			for (int i = 0; i < destroys.Count;)
				if (destroys[i].Value <= Time.time)
				{
					Object o = destroys[i].Key;
					destroys.RemoveAt(i);
					Object.DestroyImmediate(o);
				}
				else
					i++;
			var batch = loads.ToArray();
			loads.Clear();
			foreach (var load in batch)
				LoadScene(load.name, load.index, load.additive, load.op);
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		public static void Wait(float seconds) => Frames((int)Math.Ceiling(seconds / FrameTime - 0.001f));

		// Awake/OnEnable are held back while build runs, then sent to every active object in creation order.
		public static void Build(Action build)
		{
			hold++;
			try { build(); }
			finally { hold--; }
			if (hold == 0)
				foreach (GameObject g in objects.ToArray())
					g.Refresh();
		}

		public static GameObject CreateAsset(string name) => new GameObject(name) { asset = true };

		public static void RegisterPrefab(string resourcesPath, Object prefab) => prefabs[resourcesPath] = prefab;

		public static void PressKey(KeyCode key) => Input.next.Add(key);

		public static void SendApplicationPause(bool paused) => SendAll(MonoMessage.OnApplicationPause, paused);

		internal static void SendAll(MonoMessage message, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.awoken && !b.dying && b.gameObject.activeInHierarchy)
					b.Send(message, args);
		}

		static void Each(MonoMessage message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.isOn && b.started)
					b.Send(message);
		}

		static void Resume(int phase)
		{
			tick++;
			foreach (Coroutine c in coroutines.ToArray())
				if (c.Ready(phase))
					c.Step();
		}

		// Single mode first destroys every object not kept by DontDestroyOnLoad (and not an asset).
		static void LoadScene(string name, int index, bool additive, AsyncOperation op)
		{
			Scene previous = SceneManager.GetActiveScene();
			if (!additive)
			{
				foreach (GameObject g in objects.ToArray())
					if (!g.destroyed && g.transform.parentT == null && !g.ddol && !g.asset)
						Object.DestroyImmediate(g);
				SceneManager.active = new Scene(name, index);
			}
			Build(() => SceneBuilder?.Invoke(name, index));
			if (op != null)
				op.isDone = true;
			if (!additive)
				SceneManager.Changed(previous, SceneManager.active);
		}
	}
}
