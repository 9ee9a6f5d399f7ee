/*
 * Base for popup views that are filled with data of type TData; subclasses supply Populate,
 * Initialise, Activate and Deactivate. ViewType is always Empty, and the explicit INavigableObject
 * members return the component's own transform and gameObject.
 */
using UnityEngine;

namespace Pellabex.UI
{
	public abstract class PopupViewBase<TData> : MonoBehaviour, IView, INavigableObject
	{
		public event ViewActivatedEventHandler ViewActivated;
		public event ViewDeactivatedEventHandler ViewDeactivated;
		public event ViewDestroyedEventHandler ViewDestroyed;

		public ViewType ViewType
		{
			get
			{
				return ViewType.Empty;
			}
		}

		Transform INavigableObject.transform
		{
			get
			{
				return this.transform;
			}
		}

		GameObject INavigableObject.gameObject
		{
			get
			{
				return this.gameObject;
			}
		}

		public abstract void Populate(TData data);

		public abstract void Initialise();

		public abstract void Activate();

		public abstract void Deactivate();
	}

}
