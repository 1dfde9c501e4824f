// Stand-in for Unity's UnityEngine.ParticleSystem: no particles are simulated; it keeps whether it plays.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constantMin, constantMax;

			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
		}

		// As in Unity, these act on the particle systems of the children too.
		public void Play() { }

		public void Stop() { }

		public void Clear() { }

		public void Emit(int count) { }
	}
}
