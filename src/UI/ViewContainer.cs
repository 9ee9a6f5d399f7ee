using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// A layer that holds views: a view set active is parented here, shown and put in front. The
	/// other views stay as they are.
	/// </summary>
	public class ViewContainer : MonoBehaviour, IViewContainer
	{
		public virtual void SetActiveView(INavigableObject view)
		{
			if (view.transform.parent != transform)
			{
				view.transform.SetParent(transform, false);
			}

			view.transform.SetAsLastSibling();
			view.gameObject.SetActive(true);
		}

		/// <summary>
		/// Sets active the child view of the given type; a type with no child here is ignored.
		/// </summary>
		public void ChangeTo(ViewType viewType)
		{
			foreach (Transform child in transform)
			{
				IView view = child.GetComponent<IView>();
				if (view != null && view.ViewType == viewType)
				{
					SetActiveView(view);
					return;
				}
			}
		}
	}
}
