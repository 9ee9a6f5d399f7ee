// Stand-in for UnityEngine.SceneManagement: no scene files exist; loading gives a completed AsyncOperation and an empty Scene (single mode clears objects not kept by DontDestroyOnLoad),
// holding only what Resources/Scenes/<name>.json authors (a JSON prefab, made on load and destroyed on unload).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		internal int id;
		public int handle => id;
		public string name => SceneManager.Info(id)?.name;
		/// <summary>
		/// The path always sits under Assets/Scenes whatever the scene's real location, unlike
		/// Unity, which gives the scene asset's actual project path.
		/// </summary>
		public string path => name == null ? null : "Assets/Scenes/" + name + ".unity";
		public int buildIndex => SceneManager.Info(id)?.buildIndex ?? -1;
		public bool isLoaded => SceneManager.Info(id) != null;
		public int rootCount => GetRootGameObjects().Length;
		public bool IsValid() => isLoaded;
		/// <summary>
		/// A scene that is not active gives an empty array, and the active one lists every live
		/// root object including DontDestroyOnLoad ones, unlike Unity, which returns only the roots
		/// that belong to the asked scene.
		/// </summary>
		public GameObject[] GetRootGameObjects()
			=> SceneManager.GetActiveScene().id == id
				? Engine.gameObjects.Where(g => !g.destroyed && g.transform.parent == null).ToArray()
				: new GameObject[0];
		public static bool operator ==(Scene a, Scene b) => a.id == b.id;
		public static bool operator !=(Scene a, Scene b) => a.id != b.id;
		public override bool Equals(object o) => o is Scene s && s.id == id;
		public override int GetHashCode() => id;
	}

	public static partial class SceneManager
	{
		internal sealed class SceneInfo
		{
			public string name;
			public int buildIndex;
			public GameObject root;
		}

		static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo> { { 1, new SceneInfo { name = "Main", buildIndex = 0 } } };
		static int nextId = 2;
		static int activeId = 1;

		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
		public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

		internal static SceneInfo Info(int id) => scenes.TryGetValue(id, out var s) ? s : null;

		public static int sceneCount => scenes.Count;
		/// <summary>
		/// Counts loaded scenes, unlike Unity, which counts the scenes listed in Build Settings.
		/// </summary>
		public static int sceneCountInBuildSettings => scenes.Count;
		public static Scene GetActiveScene() => new Scene { id = activeId };
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			var old = GetActiveScene();
			activeId = scene.id;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index) => new Scene { id = scenes.Keys.ElementAt(index) };
		public static Scene GetSceneByName(string name) => new Scene { id = scenes.FirstOrDefault(kv => kv.Value.name == name).Key };
		public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene { id = scenes.FirstOrDefault(kv => kv.Value.buildIndex == buildIndex).Key };

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex) => LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene("Scene" + sceneBuildIndex, mode);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync("Scene" + sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync("Scene" + sceneBuildIndex, mode);
		/// <summary>
		/// Loads at once before returning an already finished operation, unlike Unity, which loads
		/// over later frames.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			Load(sceneName, mode);
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var go in Engine.gameObjects.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) Engine.DestroyNow(go);
				foreach (var id in scenes.Keys.ToList()) Unload(id);
			}
			int newId = nextId++;
			scenes[newId] = new SceneInfo { name = sceneName, buildIndex = scenes.Count };
			if (Resources.FindFile("Scenes/" + sceneName) != null)
			{
				scenes[newId].root = Object.Instantiate(Resources.Load<GameObject>("Scenes/" + sceneName));
				scenes[newId].root.name = sceneName;
			}
			var scene = new Scene { id = newId };
			if (mode == LoadSceneMode.Single) activeId = newId;
			sceneLoaded?.Invoke(scene, mode);
		}

		static void Unload(int id)
		{
			if (!scenes.ContainsKey(id)) return;
			var s = new Scene { id = id };
			sceneUnloaded?.Invoke(s);
			if (scenes[id].root != null) Object.Destroy(scenes[id].root);
			scenes.Remove(id);
		}

		[Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.isLoaded) return false; Unload(s.id); return true; }
		[Obsolete] public static bool UnloadScene(int sceneBuildIndex) { var s = GetSceneByBuildIndex(sceneBuildIndex); if (!s.isLoaded) return false; Unload(s.id); return true; }
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var s = GetSceneByName(sceneName);
			if (!s.isLoaded) return null;
			Unload(s.id);
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
	}
}
