using UnityEngine;

namespace Pellabex.Extensions
{
	public static class ComponentExtensions
	{
		public static void RemoveAllChildren(this Component source)
		{
			if (source.transform == null)
				return;

			foreach (Transform child in source.transform)
			{
				// Object.Destroy is deferred to the end of the frame, so every child is still
				// enumerated during this loop.
				Object.Destroy(child.gameObject);
			}
		}

		public static void RemoveAllChildren(this Component source, float delay)
		{
			if (source.transform == null)
				return;

			foreach (Transform child in source.transform)
			{
				// Each child is destroyed delay seconds from now.
				Object.Destroy(child.gameObject, delay);
			}
		}

		public static void DisableAllChildren(this Component source)
		{
			if (source.transform == null)
				return;

			foreach (Transform child in source.transform)
			{
				child.gameObject.SetActive(false);
			}
		}

		public static void EnableAllChildren(this Component source)
		{
			if (source.transform == null)
				return;

			foreach (Transform child in source.transform)
			{
				child.gameObject.SetActive(true);
			}
		}
	}
}
