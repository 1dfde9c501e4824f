// Stand-in for Unity's UnityEngine.Time: advanced by EngineHost.FrameTime per frame (real time too, so runs repeat).
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; } = 1f;
		public static float fixedDeltaTime { get; } = 0.02f;
		internal static float fixedNow;

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			time += deltaTime;
			realtimeSinceStartup += step;
		}
	}
}
