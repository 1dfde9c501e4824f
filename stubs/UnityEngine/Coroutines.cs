// Stand-in for Unity's coroutine types: Coroutine (a running IEnumerator with its nested ones), the yield
// instructions and AsyncOperation. EngineHost resumes them at their point of the frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object wait;
		int waitFrame, waitTick;
		List<Coroutine> waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		// phase: 0 after Update, 1 end of frame, 2 fixed step.
		internal bool Ready(int phase)
		{
			if (done || waitTick == EngineHost.tick)
				return false;
			switch (wait)
			{
				case Coroutine _: return false;
				case WaitForEndOfFrame _: return phase == 1;
				case WaitForFixedUpdate _: return phase == 2;
				case AsyncOperation op: return phase == 0 && op.isDone;
				default: return phase == 0 && Time.frameCount > waitFrame;
			}
		}

		// Runs to the next yield; a nested IEnumerator (also a CustomYieldInstruction or WWW) runs as a child at once.
		internal void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					done = true;
				}
				if (done)
					return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count > 0)
						continue;
					done = true;
					waiters?.ForEach(w => { if (!w.done) w.Step(); });
					return;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator child)
				{
					stack.Push(child);
					continue;
				}
				if (yielded is Coroutine c)
				{
					if (c.done)
						continue;
					(c.waiters ??= new List<Coroutine>()).Add(this);
				}
				wait = yielded;
				waitFrame = Time.frameCount;
				waitTick = EngineHost.tick;
				return;
			}
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
