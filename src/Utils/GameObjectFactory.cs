using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Makes game objects from a prefab (given, or loaded by Resources path) for a GameObjectPool.
	/// Get and Return let a subclass prepare an item as it leaves or comes back to the pool.
	/// </summary>
	public class GameObjectFactory
	{
		private readonly GameObject prefab;

		public GameObjectFactory(string prefabPath) : this(Resources.Load<GameObject>(prefabPath))
		{
		}

		public GameObjectFactory(GameObject prefab)
		{
			this.prefab = prefab;
		}

		public virtual GameObject Create()
		{
			return Object.Instantiate(prefab);
		}

		public virtual void Get(GameObject item)
		{
		}

		public virtual void Return(GameObject item)
		{
		}
	}
}
