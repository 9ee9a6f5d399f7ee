/*
 * Maps popup data types to factory types. CreatePopup resolves the mapped factory from the
 * injected Zenject container and passes it the data. Map returns this so calls can be chained, and
 * Dispose clears all mappings.
 */
using UnityEngine;
using Zenject;
using System;
using System.Collections.Generic;

namespace Pellabex.UI
{
	public class PopupFactory : IDisposable
	{
		readonly Dictionary<Type, Type> map = new Dictionary<Type, Type>();

		[Inject]
		private DiContainer container;

		public PopupFactory Map<TData, TFactory>() where TFactory : class, IPopupViewFactory <TData>
		{
			// Dictionary.Add throws if the same data type is mapped twice.
			this.map.Add(typeof(TData), typeof(TFactory));
			return this;
		}

		public void CreatePopup<TData>(TData data)
		{
			if (!this.map.ContainsKey(typeof(TData)))
			{
				throw new Exception("No mapping for popup data type " + typeof(TData).Name);
			}

			Type factoryType = this.map[typeof(TData)];
			IPopupViewFactory<TData> factory = this.container.Resolve(factoryType) as IPopupViewFactory<TData>;
			factory.Create(data);
		}

		public void UnmapAll()
		{
			this.map.Clear();
		}

		public void Dispose()
		{
			this.UnmapAll();
		}
	}
}
