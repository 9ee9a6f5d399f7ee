/*
 * Drives a fixed-position camera for a multi-fighter raid, storing position, look-at target and
 * field of view in cameraData, which Apply writes to the cameras. While the scroller node is
 * Fighting, the look-at eases toward the centre of the bounds around the user and every living
 * fighter, and the field of view eases to the upper end of fovRange when more than two are framed.
 * Otherwise it follows the first fighter view with an offset. Impacts briefly blur around a head,
 * and snapshot mode freezes all updates.
 */
using Pellabex.Effects;
using UnityEngine;
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno {
	public class RaidCamera : CameraMovement<RaidCameraData> {

		[SerializeField]
		private Vector3 basePosition = new Vector3(0f, 9.64f, -17.4f);
		[SerializeField, Range(1f, 50f)]
		private float baseFieldOfView = 14.8f;

		[Header("Fighting Mode")]
		[SerializeField, Range(0f, 1f)]
		private float positionDamping = 0.1f;
		[SerializeField, Range(0f, 1f)]
		private float lookAtDamping = 0.1f;
		[SerializeField]
		private float fovDamping = 1f;
		[SerializeField]
		private Vector2 fovRange = new Vector2(12f, 14.8f);

		[Header("Walking Mode")]
		[SerializeField, Range(0f, 1f)]
		private float walkingPositionDamping = 1f;
		[SerializeField, Range(0f, 1f)]
		private float walkingLookAtDamping = 1f;
		[SerializeField] private Vector3 walkingLookAtOffset = new Vector3(0.1f, 0f, 0f);
		/// <summary>
		/// Used as a per-frame Lerp fraction: 1 jumps straight to baseFieldOfView, 0 never moves.
		/// </summary>
		[SerializeField]
		private float walkingFovDamping = 1f;

		[SerializeField]
		private SnapshotCamera snapshotCamera;

		/// <summary>
		/// Counts down every update; the blur is switched off when it passes 1.
		/// </summary>
		private int radialBlurTimer;
		private Quaternion baseRotationQuat;

		/// <summary>
		/// Kept as a field so the gizmos can draw the last framing centre.
		/// </summary>
		private Bounds bounds;
		private FightControllerConfig config;

		/// <summary>
		/// Velocity state owned by the SmoothDamp calls; it must persist between frames.
		/// </summary>
		private Vector3 lookAtVelocity = Vector3.zero;
		private Vector3 positionVelocity = Vector3.zero;
		private float fovVelocity = 0f;

		private bool snapshotMode;
		
		#region camera master

		public override void Activate(object data) {
			// UpdateAll reads config.scrollerNode every frame, so the data passed here must be a
			// FightControllerConfig.
			config = data as FightControllerConfig;
			gameObject.SetActive(true);
			cameraData.EnableSharedCamera(false);

			snapshotCamera.Activate(cameraData);

			// Starts at the walking pose at once; fighterViews needs at least one view, and index
			// 0 is the one followed.
			var fighterView = cameraData.fighterViews[0];
			var lookatPos = fighterView.cameraTarget.position + walkingLookAtOffset;
			cameraData.currentCameraPosition = basePosition;
			cameraData.currentLookAtPosition = lookatPos;
			cameraData.fieldOfView = baseFieldOfView;
			cameraData.ApplyTransform(clampPosition: false);
		}

		/// <summary>
		/// Editor aid: cyan at each fighter target, green at the framing centre, red at the current
		/// look-at, joined by a line.
		/// </summary>
		private void OnDrawGizmos() {
			Gizmos.color = Color.cyan;
			for (int i = 0; i < cameraData.fighterViews.Count; i++) {
				var fighterView = cameraData.fighterViews[i];
				Gizmos.DrawWireSphere(fighterView.cameraTarget.position, 0.05f);
			}
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(bounds.center, 0.05f);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(cameraData.currentLookAtPosition, 0.05f);
			Gizmos.DrawLine(bounds.center, cameraData.currentLookAtPosition);
		}

		public override void UpdateAll() {
			if (snapshotMode) {
				return;
			}
			if (config.scrollerNode.state == ScrollerNodeState.Fighting) {
				
				// The Bounds is reset here and then starts at the first framed fighter with zero
				// size.
				bounds = new Bounds();
				int aliveFighterCount = 0;
				for (int i = 0; i < cameraData.fighterViews.Count; i++) {
					var fighterView = cameraData.fighterViews[i];
					// The user's fighter is always framed, even if dead; others only while alive.
					if (fighterView.fighter == cameraData.userFighter || !fighterView.fighter.IsDead) {
						if (aliveFighterCount == 0) {
							bounds = new Bounds(fighterView.cameraTarget.position, Vector3.zero);
						}
						aliveFighterCount++;
						bounds.Encapsulate(fighterView.cameraTarget.position);
					}
				}
				cameraData.currentCameraPosition = Vector3.SmoothDamp(cameraData.currentCameraPosition, basePosition, ref positionVelocity, positionDamping);
				cameraData.currentLookAtPosition = Vector3.SmoothDamp(cameraData.currentLookAtPosition, bounds.center, ref lookAtVelocity, lookAtDamping);
				// Example: user plus two living enemies frames 3 and targets fovRange.y (14.8 by
				// default); two or fewer target fovRange.x (12).
				var desFov = aliveFighterCount > 2 ? fovRange.y : fovRange.x;
				cameraData.fieldOfView = Mathf.SmoothDamp(cameraData.fieldOfView, desFov, ref fovVelocity, fovDamping);
			} else {
				// Walking around the arena
				var fighterView = cameraData.fighterViews[0];
				var lookatPos = fighterView.cameraTarget.position + walkingLookAtOffset;
				cameraData.currentCameraPosition = Vector3.SmoothDamp(cameraData.currentCameraPosition, basePosition, ref positionVelocity, walkingPositionDamping);
				cameraData.currentLookAtPosition = Vector3.SmoothDamp(cameraData.currentLookAtPosition, lookatPos, ref lookAtVelocity, lookAtDamping);
				// Walking eases position with walkingPositionDamping but the look-at with the
				// fighting lookAtDamping.
				cameraData.fieldOfView = Mathf.Lerp(cameraData.fieldOfView, baseFieldOfView, walkingFovDamping);
			}


			// The post-decrement compares the old value: from 15 set in OnImpactHit, the blur
			// turns off on the fifteenth update after the hit.
			if (radialBlurTimer-- == 1) {
				cameraData.DeactivatePostEffect<RadialBlur>();
			}
		}

		/// <summary>
		/// Blurs around the enemy head when isUser is true, else around the head of
		/// fighterViews[0]. The timer is reset even when no view belongs to the user's opponent and
		/// the method returns early.
		/// </summary>
		public override void OnImpactHit(Vector3 position, bool isUser, string tacticId) {
			radialBlurTimer = 15;

			var enemy = cameraData.userFighter.Opponent;
			FighterView enemyFighterView = null;
			for (var index = 0; index < cameraData.fighterViews.Count; index++) {
				if (cameraData.fighterViews[index].fighter == enemy) {
					enemyFighterView = cameraData.fighterViews[index];
					break;
				}
			}
			if (enemyFighterView == null) {
				return;
			}

			var screenDiff = isUser ? enemyFighterView.Head.position : cameraData.fighterViews[0].Head.position;

			var screenPos = cameraData.fightCamera.WorldToViewportPoint(screenDiff);
			var radialBlur = cameraData.GetPostEffect<RadialBlur>();
			radialBlur.centerScreenPoint.x = screenPos.x;
			radialBlur.centerScreenPoint.y = screenPos.y;
			radialBlur.blurAmount = new Vector2(0.005f, 0.005f);
			cameraData.ActivatePostEffect<RadialBlur>();
		}

		/// <summary>
		/// Writes the stored pose and FOV to the cameras without clamping the position.
		/// </summary>
		public override void Apply() {
			cameraData.ApplyTransform(clampPosition: false);
			cameraData.ApplyAllFOV();
		}

		#endregion

		#region Snapshot camera

		public void CreateSnapshot() {
			if (snapshotMode) {
				return;
			}
			snapshotMode = true;
			snapshotCamera.CreateSnapshot();
		}

		public void ClearSnapshot() {
			snapshotMode = false;
			snapshotCamera.ClearSnapshot();
		}

		#endregion
	}
}
