namespace Pellabex.Quaneno
{
	using UnityEngine;

	/// <summary>
	///  A close camera shot that essentially just frames the FighterPivot settings from
	///  the CameraData. This is perhaps the simplest ICameraShot and will likely form the
	///  basis for many other shots :)
	/// </summary>
	public class CloseShot : CameraShotBase
	{
		/// <summary>
		/// Frames the fighters' midpoint from the shot settings each frame. The target position
		/// must be written before base.UpdateAll so the base sees this frame's value.
		/// </summary>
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
