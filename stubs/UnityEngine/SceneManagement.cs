// Stand-in for Unity's UnityEngine.SceneManagement: scene loads are queued to the end of the frame, where
// EngineHost has the host's SceneBuilder build them; the active scene has a name and build index.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Additive }

	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }

		internal Scene(string name, int buildIndex)
		{
			this.name = name;
			this.buildIndex = buildIndex;
		}
	}

	public static class SceneManager
	{
		internal static Scene active;

		public static event Action<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene() => active.name != null ? active : new Scene(EngineHost.SceneNames.Length > 0 ? EngineHost.SceneNames[0] : "", 0);

		public static void LoadScene(string sceneName) => Queue(sceneName, Array.IndexOf(EngineHost.SceneNames, sceneName), false, null);

		public static void LoadScene(int sceneBuildIndex) =>
			Queue(sceneBuildIndex >= 0 && sceneBuildIndex < EngineHost.SceneNames.Length ? EngineHost.SceneNames[sceneBuildIndex] : null, sceneBuildIndex, false, null);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			// For a scene that is not in the list, the operation is still returned but is never
			// queued, so it never completes; Unity returns null instead.
			var op = new AsyncOperation();
			Queue(sceneName, Array.IndexOf(EngineHost.SceneNames, sceneName), mode == LoadSceneMode.Additive, op);
			return op;
		}

		static void Queue(string name, int index, bool additive, AsyncOperation op)
		{
			if (name == null || index < 0)
				Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
			else
				EngineHost.loads.Add((name, index, additive, op));
		}

		internal static void Changed(Scene previous, Scene current) => activeSceneChanged?.Invoke(previous, current);
	}
}
