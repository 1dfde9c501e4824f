// Stand-in for Unity's UnityEngine.MonoBehaviour: the messages (found by reflection, any access) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly string[] messages = Enum.GetNames(typeof(MonoMessage));
		static readonly Dictionary<Type, MethodInfo[]> found = new Dictionary<Type, MethodInfo[]>();

		internal bool awoken, started, isOn;
		List<Coroutine> routines;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			(routines ??= new List<Coroutine>()).RemoveAll(r => r.done);
			routines.Add(c);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.done = true;
		}

		public void StopAllCoroutines()
		{
			routines?.ForEach(r => r.done = true);
			routines = null;
		}

		// Brings the messages in line with the state: Awake on first activation, then OnEnable/OnDisable.
		internal void Refresh()
		{
			if (dying || EngineHost.hold > 0 || gameObject.IsAsset)
				return;
			if (!awoken && gameObject.activeInHierarchy)
			{
				awoken = true;
				Send(MonoMessage.Awake);
			}
			if (!gameObject.activeInHierarchy)
				StopAllCoroutines();
			bool on = awoken && enabledField && !dying && gameObject.activeInHierarchy;
			if (on != isOn)
			{
				isOn = on;
				Send(on ? MonoMessage.OnEnable : MonoMessage.OnDisable);
			}
		}

		internal override void Kill()
		{
			if (dying)
				return;
			dying = true;
			if (isOn)
			{
				isOn = false;
				Send(MonoMessage.OnDisable);
			}
			StopAllCoroutines();
			if (awoken)
				Send(MonoMessage.OnDestroy);
			destroyed = true;
		}

		internal void Send(MonoMessage message, params object[] args)
		{
			Type type = GetType();
			if (!found.TryGetValue(type, out MethodInfo[] methods))
			{
				found[type] = methods = new MethodInfo[messages.Length];
				for (int i = 0; i < messages.Length; i++)
					for (Type t = type; t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
						methods[i] = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.FirstOrDefault(m => m.Name == messages[i] && m.GetParameters().Length == (i == (int)MonoMessage.OnApplicationPause ? 1 : 0));
			}
			MethodInfo method = methods[(int)message];
			if (method == null)
				return;
			try
			{
				// Any message that returns an IEnumerator runs as a coroutine here; Unity allows
				// this for Start but not for Awake or Update.
				if (method.Invoke(this, args.Length > 0 ? args : null) is IEnumerator routine)
					StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	/// <summary>
	/// Only these messages are ever sent; FixedUpdate, OnApplicationFocus, OnApplicationQuit and
	/// Unity's other messages never arrive.
	/// </summary>
	internal enum MonoMessage { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause }
}
