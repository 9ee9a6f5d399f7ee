using System;
using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// View container used to drive modal dialogs. Views contained within will overlay one another.
	/// </summary>
	public class ModalViewContainer : ViewContainer
	{
		public override void SetActiveView(INavigableObject view)
		{
			if (view == null)
			{
				throw new Exception("Child is not of type ViewBase");
			}

			// Parenting happens first so the new view is included in the loop below.
			if (view.transform.parent != transform)
			{
				view.transform.SetParent(transform, false);
			}

			// Only the chosen view stays active; every other child is hidden, so exactly one
			// dialog shows at a time.
			foreach (Transform t in transform)
			{
				if (t.gameObject == view.gameObject)
				{
					view.gameObject.SetActive(true);
				}
				else
				{
					t.gameObject.SetActive(false);
				}
			}
		}
	}
}
