// Stand-in for Unity's UnityEngine.Random: a process-wide generator, seeded differently each run as Unity's is.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		// The upper bound is excluded for ints.
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

		public static float Range(float min, float max) => min + (max - min) * value;

		public static float value => (float)rng.NextDouble();

		public static Vector2 insideUnitCircle
		{
			get
			{
				float r = System.MathF.Sqrt(value), a = value * 2f * System.MathF.PI;
				return new Vector2(r * System.MathF.Cos(a), r * System.MathF.Sin(a));
			}
		}
	}
}
