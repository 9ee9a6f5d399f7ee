using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Reuses game objects made by a GameObjectFactory: Get takes a returned one (skipping any
	/// destroyed meanwhile) or makes a new one.
	/// </summary>
	public class GameObjectPool
	{
		private readonly GameObjectFactory factory;
		private readonly Stack<GameObject> items = new Stack<GameObject>();

		public GameObjectPool(GameObjectFactory factory)
		{
			this.factory = factory;
		}

		public GameObject Get()
		{
			GameObject item = null;
			while (item == null && items.Count > 0)
			{
				item = items.Pop();
			}
			if (item == null)
			{
				item = factory.Create();
			}
			factory.Get(item);
			return item;
		}

		public T Get<T>() where T : Component
		{
			return Get().GetComponent<T>();
		}

		public void Return(GameObject item)
		{
			factory.Return(item);
			items.Push(item);
		}

		/// <summary>
		/// Destroys the items waiting in the pool; items out of it are left alone.
		/// </summary>
		public void Clear()
		{
			foreach (GameObject item in items)
			{
				if (item != null)
				{
					Object.Destroy(item);
				}
			}
			items.Clear();
		}
	}
}
