// Stand-in for Unity's UnityEngine.Input: a key that EngineHost.PressKey pressed is down during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, Keypad5 = 261 }

	public static class Input
	{
		internal static HashSet<KeyCode> next = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		internal static void NextFrame()
		{
			down = next;
			next = new HashSet<KeyCode>();
		}
	}
}
