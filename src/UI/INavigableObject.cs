using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// Anything a view container can parent and show.
	/// </summary>
	public interface INavigableObject
	{
		Transform transform { get; }

		GameObject gameObject { get; }
	}
}
