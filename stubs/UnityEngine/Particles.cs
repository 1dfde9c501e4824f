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

		public bool isPlaying { get; private set; }

		// As in Unity, these act on the particle systems of the children too.
		public void Play()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
				p.isPlaying = true;
		}

		public void Stop()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
				p.isPlaying = false;
		}

		public void Clear() { }

		public void Emit(int count) { }
	}
}
