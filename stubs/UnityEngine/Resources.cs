// Stand-in for Unity's UnityEngine.Resources: Load returns the prefab the host registered under the path
// (or the asked component on it); any other asset is a blank placeholder of the asked type named by the path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (EngineHost.prefabs.TryGetValue(path, out Object prefab))
			{
				if (systemTypeInstance.IsInstanceOfType(prefab))
					return prefab;
				return (prefab as GameObject)?.comps.Find(systemTypeInstance.IsInstanceOfType);
			}
			if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance))
				return null;
			string key = systemTypeInstance.FullName + ":" + path;
			if (!placeholders.TryGetValue(key, out Object asset))
			{
				placeholders[key] = asset = (Object)Object.New(systemTypeInstance);
				asset.name = path;
			}
			return asset;
		}
	}
}
