/*
 * Frames the fighters the same way as a close shot. After the base update it copies the final
 * camera and look-at positions into the current ones and sets the field of view directly, so the
 * camera starts on its computed framing at once.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class InitialShot : CameraShotBase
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

			// Must follow base.UpdateAll so the final look-at position it copies is the freshly
			// computed one.
			cameraData.currentCameraPosition = cameraData.finalCameraPosition;
			cameraData.currentLookAtPosition = cameraData.finalLookAtPosition;
			cameraData.fieldOfView = shotSettings.fieldOfView;
		}
	}
}
