using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Blob shadow of a fighter: when the floor is marked dirty (round reset), the shadow
	/// material is given the floor height again on the next LateUpdate.
	/// </summary>
	public class UpdateShadowMaterial : MonoBehaviour
	{
		[SerializeField]
		private float floorHeight;

		public bool FloorDirty { get; set; }

		private void LateUpdate()
		{
			if (!FloorDirty)
			{
				return;
			}

			FloorDirty = false;
			Renderer shadowRenderer = GetComponent<Renderer>();
			if (shadowRenderer != null)
			{
				shadowRenderer.material.SetFloat("_FloorHeight", floorHeight);
			}
		}
	}
}
