// Stand-in for Zenject's factories: GameObjectFactory<T> clones its bound prefab and injects it; Factory<...> builds through the container.
using UnityEngine;

namespace Zenject
{
	internal interface IPrefabFactory
	{
		void SetPrefab(GameObject prefab);
	}

	public class GameObjectFactory<TValue> : IPrefabFactory
	{
		[Inject] private DiContainer container;
		private GameObject prefab;

		void IPrefabFactory.SetPrefab(GameObject prefab)
		{
			this.prefab = prefab;
		}

		public virtual TValue Create()
		{
			container.InstantiatePrefab(prefab, typeof(TValue), out Component component);
			return (TValue)(object)component;
		}
	}

	public class Factory<TValue>
	{
		[Inject] private DiContainer container;

		public virtual TValue Create()
		{
			return container.Instantiate<TValue>();
		}
	}

	public class Factory<TParam1, TValue>
	{
		[Inject] private DiContainer container;

		public virtual TValue Create(TParam1 param1)
		{
			return container.Instantiate<TValue>(param1);
		}
	}
}
