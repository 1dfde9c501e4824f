// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents holding a working listener list.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are not serialized, so a cloned event starts without them, as in Unity.
		[NonSerialized] List<Delegate> listeners;

		protected void Add(Delegate d) => (listeners ??= new List<Delegate>()).Add(d);
		protected void Remove(Delegate d) => listeners?.RemoveAll(l => l.Equals(d));
		public void RemoveAllListeners() => listeners?.Clear();

		// A copy, so that listeners may add or remove listeners while the event runs.
		protected Delegate[] Listeners() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke()
		{
			foreach (Delegate d in Listeners())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Listeners())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
