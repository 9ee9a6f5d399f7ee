/*
 * Holds the camera on a point fixed at activation, halfway between the two fighters' bounds
 * centres, so later fighter movement doesn't shift the framing. Each update sets position, look-at
 * and smoothed field of view from that point. It signals the shot finished once position movement
 * is done.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class TutorialOutShot : CameraShotBase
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

			SetCameraFieldOfViewSmoothed(shotSettings.fieldOfView, shotSettings.fieldOfViewDamping);

			// Check if shot finished.
			if (PositionMovementFinished)
			{
				OnShotFinished();
			}
		}

		public override void Activate()
        {
            base.Activate();
			// Example: centres (0,0,0) and (4,0,2) fix the midpoint at (2,0,1).
			fixedMidPosition = (cameraData.UserBounds.center + cameraData.OpponentBounds.center) * 0.5f;
        }
	}
}
