// Stand-in for Unity's UnityEngine.ParticleSystem: no particles are simulated.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constantMin, constantMax;

			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
		}

		public void Play() { }

		public void Stop() { }

		public void Clear() { }

		public void Emit(int count) { }
	}
}
