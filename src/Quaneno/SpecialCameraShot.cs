/*
 * Sets damping from its settings and places the camera at the offset position around the fighters'
 * midpoint. It leaves look-at and field of view to the base update, so its body matches
 * CloseShot's.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class SpecialCameraShot : CameraShotBase
	{
		public override void UpdateAll()
		{
			// Get settings.
			float viewingDistance = shotSettings.targetToCameraDistance;
			Vector3 midPoint = FighterMidPosition;
			float baseAngle = shotSettings.baseRotationAngle;

			// Damping.
			cameraData.positionDamping = shotSettings.positionDamping;
			cameraData.lookAtDamping = shotSettings.lookAtDamping;

			// Calculate target camera positions.
			cameraData.finalCameraPosition = cameraData.targetCameraPosition = TargetCameraPosition(shotSettings.targetCameraPositionOffset, midPoint, baseAngle, viewingDistance);

			base.UpdateAll();
		}
	}
}
