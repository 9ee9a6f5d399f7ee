using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Scrolls its material's texture so the texture's centre sits on Target as SourceCamera sees
	/// it (the starburst behind the standing fighter's head).
	/// </summary>
	public class VfxMaterialOffsetTargetTracker : MonoBehaviour
	{
		public Camera SourceCamera { get; set; }

		public Transform Target { get; set; }

		private void LateUpdate()
		{
			if (SourceCamera == null || Target == null)
			{
				return;
			}

			Vector3 viewportPoint = SourceCamera.WorldToViewportPoint(Target.position);
			GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.5f - viewportPoint.x, 0.5f - viewportPoint.y);
		}
	}
}
