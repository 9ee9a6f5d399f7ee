/*
 * Like the tutorial out shot, it freezes the fighters' midpoint at activation and frames position,
 * look-at and smoothed field of view from it. Its update never calls OnShotFinished or
 * base.UpdateAll.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class TutorialOverShoulderShot : CameraShotBase
	{
		private Vector3 fixedMidPosition;
		
		public override void UpdateAll()
		{
			// Get settings.
			float viewingDistance = shotSettings.targetToCameraDistance;
			float baseAngle = shotSettings.baseRotationAngle;

			// Damping.
			cameraData.positionDamping = shotSettings.positionDamping;
			cameraData.lookAtDamping = shotSettings.lookAtDamping;

			// Calculate target camera positions.
			cameraData.finalCameraPosition = cameraData.targetCameraPosition = TargetCameraPosition(shotSettings.targetCameraPositionOffset, fixedMidPosition, baseAngle, viewingDistance);
			cameraData.finalLookAtPosition = cameraData.targetLookAtPosition = TargetLookAtPosition(shotSettings.targetLookAtPositionOffset, fixedMidPosition);

			// Calculate final field of view height.
			SetCameraFieldOfViewSmoothed(shotSettings.fieldOfView, shotSettings.fieldOfViewDamping);
		}

		public override void Activate()
        {
            base.Activate();
			// Set only here, after base.Activate, so the midpoint stays fixed while the shot runs.
			fixedMidPosition = (cameraData.UserBounds.center + cameraData.OpponentBounds.center) * 0.5f;
        }
	}
}
