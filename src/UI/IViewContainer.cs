using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// A layer or panel that holds views.
	/// </summary>
	public interface IViewContainer
	{
		Transform transform { get; }

		void SetActiveView(INavigableObject view);
	}
}
