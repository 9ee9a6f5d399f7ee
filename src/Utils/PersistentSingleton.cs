using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// A MonoBehaviour that lives once for the whole run: Instance finds the one in the scene or
	/// creates it, and it survives scene loads. A second copy destroys itself on Awake.
	/// </summary>
	public class PersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
					DontDestroyOnLoad(instance.gameObject);
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			if (instance == null)
			{
				instance = this as T;
				DontDestroyOnLoad(gameObject);
			}
			else if (instance != this)
			{
				Destroy(gameObject);
			}
		}
	}
}
