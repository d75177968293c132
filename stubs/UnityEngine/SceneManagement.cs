// Stand-in for Unity's UnityEngine.SceneManagement and UnityEngine.Assertions. LoadScene does what a scene
// switch does to the hierarchy: every root object not marked DontDestroyOnLoad goes at the end of the
// frame, and the scene's content, the prefab Resources/Scenes/<name>, is put in its place. A scene that is not there
// (in Unity, not in the build) is an error logged, and the current scene stays.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		/// <summary>The name of the scene loaded last ("Main" at the start).</summary>
		public static string activeSceneName { get; private set; } = "Main";

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			var content = Resources.Load<GameObject>("Scenes/" + sceneName);
			if (content == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no Resources/Scenes/" + sceneName); return; }
			if (mode == LoadSceneMode.Single)
				foreach (var root in Engine.Roots().Where(r => !r.keptOnLoad)) Object.Destroy(root);
			Object.Instantiate(content).name = sceneName;
			activeSceneName = sceneName;
		}
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Unity's assertions: a failed one is logged as an error (Unity's default, not thrown).</summary>
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed. " + message); }
		public static void IsFalse(bool condition, string message = null) { IsTrue(!condition, message); }
		public static void IsNotNull(object value, string message = null) { IsTrue(value != null && !(value is Object o && o == null), message); }
	}
}
