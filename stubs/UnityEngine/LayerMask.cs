// Stand-in for Unity's UnityEngine.LayerMask: layer names to numbers. The project's own layers (set in Unity's
// project settings, not here) get the user layers from 8 up in the order they are first asked for.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};

		public static int NameToLayer(string layerName)
		{
			lock (layers)
			{
				if (!layers.TryGetValue(layerName, out int layer))
				{
					layer = 8 + layers.Count - 5;
					if (layer > 31)
						return -1;
					layers[layerName] = layer;
				}
				return layer;
			}
		}
	}
}
