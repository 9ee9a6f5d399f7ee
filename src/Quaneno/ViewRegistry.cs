using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Simple registry of views used by video overlay.
	/// 
	/// To ensure that all views are always destroyed when need, 
	/// this registry helps to destroy all registered views simultaneously.
	/// 
	/// The reason: when we enable and disable panel overlays
	/// not through passing references and changing on/off status,
	/// but through instantiating whole object and then destroying object,
	/// signals (used for registry) are both called at first to all enabled objects and disabled objects.
	/// So, this simple registry "absorbs" all signals.
	/// </summary>
	public class ViewRegistry
	{
		/// <summary>
		/// The views.
		/// </summary>
		private readonly List<GameObject> views = new List<GameObject>();

		/// <summary>
		/// Add specified view for futhure registry.
		/// </summary>
		/// <param name="view">View.</param>
		public void Add(GameObject view) {
			views.Add(view);
		}

		/// <summary>
		/// Add specified view for futhure registry.
		/// </summary>
		/// <param name="view">View.</param>
		public void Add(Component view)
		{
			Add(view.gameObject);
		}

		/// <summary>
		/// Destroy all registered views.
		/// </summary>
		public void DestroyAll()
		{
			// The list is never cleared, so later calls pass already destroyed objects to Destroy
			// again.
			foreach(GameObject view in views)
			{
				// Unity destroys the object at the end of the current frame, not at once.
				GameObject.Destroy(view);
			}
		}
	}
}
