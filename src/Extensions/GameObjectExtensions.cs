using UnityEngine;

namespace Pellabex.Extensions
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Depth-first search of the children (not the object itself); null when none has the name.
		/// </summary>
		public static GameObject FindChildRecursiveByName(this GameObject self, string name)
		{
			foreach (Transform child in self.transform)
			{
				if (child.name == name)
				{
					return child.gameObject;
				}
				GameObject found = child.gameObject.FindChildRecursiveByName(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
