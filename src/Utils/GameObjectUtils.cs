using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Instantiating prefabs (by Resources path under Prefabs/, or given) under a parent, and
	/// hierarchy helpers.
	/// </summary>
	public static class GameObjectUtils
	{
		private const string PREFABS_PATH = "Prefabs/";

		public static GameObject InstantiatePrefab(string path, string name, Transform parent)
		{
			return InstantiatePrefab(Resources.Load<GameObject>(PREFABS_PATH + path), name, parent);
		}

		public static T InstantiatePrefab<T>(string path, string name, Transform parent) where T : Component
		{
			return InstantiatePrefab(path, name, parent).GetComponent<T>();
		}

		public static T InstantiatePrefab<T>(GameObject prefab, string name, Transform parent) where T : Component
		{
			return InstantiatePrefab(prefab, name, parent).GetComponent<T>();
		}

		private static GameObject InstantiatePrefab(GameObject prefab, string name, Transform parent)
		{
			GameObject instance = Object.Instantiate(prefab);
			instance.name = name;
			instance.transform.SetParent(parent, false);
			return instance;
		}

		/// <summary>
		/// The game object of the nearest Canvas at or above the given object, or null.
		/// </summary>
		public static GameObject GetParentCanvasGameObject(GameObject gameObject)
		{
			Canvas canvas = gameObject.GetComponentInParent<Canvas>();
			return canvas != null ? canvas.gameObject : null;
		}

		public static void DestroyAllChildren(this GameObject gameObject)
		{
			foreach (Transform child in gameObject.transform)
			{
				Object.Destroy(child.gameObject);
			}
		}
	}
}
