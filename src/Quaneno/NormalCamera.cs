/*
 * Picks a fight camera shot each frame from child CameraShotBase components and adds impact blur
 * and snapshot freezing. Initialize gathers all child shots, inactive ones included, initialises
 * and deactivates them. Each UpdateAll, unless frozen, a forced shot wins; otherwise the
 * horizontal distance between the two fighters picks a close-up for the current tactic, an
 * approach shot for approach tactics, or a wide-angle shot whose distance threshold fits. Activate
 * applies a NormalCameraSetup, optionally snapping to the fixed shot, and forced shots chain
 * through nextShotId when cleared or finished.
 */
using System.Linq;
using Pellabex.Effects;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Pellabex.Quaneno {
	public class NormalCamera : FightCameraBase, ISnapshotCamera {

		public CameraShotBase forcedCameraShot;
		/// <summary>
		/// True by default; Activate sets it from NormalCameraSetup.AllowCloseUps.
		/// </summary>
		private bool enableCloseUpShots = true;

		[SerializeField]
		private float distanceThresholdForCloseUp;

		[SerializeField]
		private SnapshotCamera snapshotCamera;

		/// <summary>
		/// Frames of radial blur left after an impact; counts down in UpdateAll.
		/// </summary>
		private int radialBlurTimer = 0;

		private bool snapshotMode;

		#region Initialisation

		public override void Initialize(object cameraData) {
			base.Initialize(cameraData);

			// The true argument includes inactive children, so disabled shot objects still
			// register.
			var newShots = GetComponentsInChildren<CameraShotBase>(true);
			foreach (var shot in newShots) {
				shots.Add(shot);
				shot.Initialise(this.cameraData);
				shot.Deactivate();
			}
		}

#endregion

		public override void Activate(object data) {
			cameraData.ClearEffects();
			snapshotCamera.Activate(cameraData);
			gameObject.SetActive(true);
			var setup = data as NormalCameraSetup;
			if (setup != null) {
				if (setup.Snap) {
					// First throws if there is no Fixed shot. The shot is then run through five
					// update and apply rounds at once.
					ChangeShot(shots.First((s) => s.shotSettings.shotType == ShotType.Fixed));
					for (var index = 0; index < 5; index++) {
						currentShot.UpdateAll();
						Apply();
					}
				}
				if (setup.AllowCloseUps) {
					EnableCloseUpShots();
				}
				else {
					DisableCloseUpShots();
				}
			}
			cameraData.EnableSharedCamera(false);
		}

		#region Close up specific

		/// <summary>
		/// Prefers a close-up whose moveIds contain the current tactic's Id, otherwise the one
		/// listing "default"; First throws if none does.
		/// </summary>
		private CameraShotBase GetCloseUpShotForTactic() {
			var closeUps = shots.FindAll((s) => s.shotSettings.shotType == ShotType.CloseUp);
			if (cameraData.currentTactic != null) {
				var moveshot = closeUps.FirstOrDefault(
					(m) => m.shotSettings.moveIds.Contains(cameraData.currentTactic.Id));
				if (moveshot != null) {
					return moveshot;
				}
			}
			var defaultShot = closeUps.First((m) => m.shotSettings.moveIds.Contains("default"));
			return defaultShot;
		}

		/// <summary>
		/// True only when a tactic is set and some approach shot lists its Id.
		/// </summary>
		private bool IsApproachMove() {
			var approachShots = shots.FindAll((s) => s.shotSettings.shotType == ShotType.Approach);
			if (cameraData.currentTactic != null && approachShots.Any((m) => m.shotSettings.moveIds.Contains(cameraData.currentTactic.Id))) {
				return true;
			}
			return false;
		}

		private CameraShotBase GetApproachShot() {
			var approachShots = shots.FindAll((s) => s.shotSettings.shotType == ShotType.Approach);
			if (cameraData.currentTactic != null) {
				var moveshot = approachShots.FirstOrDefault(
					(m) => m.shotSettings.moveIds.Contains(cameraData.currentTactic.Id));
				if (moveshot != null) {
					return moveshot;
				}
			}
			// UpdateAll calls this only after IsApproachMove found a match, so there the tactic
			// branch returns first.
			return approachShots[0];
		}
		private bool IsCloseUpShot(float positionDelta) {
			return enableCloseUpShots && positionDelta < distanceThresholdForCloseUp;
		}

		#endregion

		public override void UpdateAll() {
			if (snapshotMode) {
				return;
			}
			// With 6 set by OnImpactHit, the blur is switched off on the fifth update after the
			// hit, when the count reaches 1.
			if (radialBlurTimer > 0) {
				radialBlurTimer--;
				if (radialBlurTimer == 1) {
					cameraData.DeactivatePostEffect<RadialBlur>();
				}
			}
			// A forced shot bypasses distance-based selection and the base update; only the shot
			// itself is updated.
			if (forcedCameraShot != null) {
				ChangeShot(forcedCameraShot);
				currentShot.UpdateAll();
				return;
			}
			// Example: fighters at x 2 and -1.5 give delta 3.5; with a close-up threshold of 4 and
			// close-ups enabled, a close-up is chosen.
			var delta = Mathf.Abs(cameraData.userFighterView.transform.position.x - cameraData.opponentFighterView.transform.position.x);
			if (IsCloseUpShot(delta)) {
				ChangeShot(GetCloseUpShotForTactic());
			}
			else if (IsApproachMove()) {
				ChangeShot(GetApproachShot());
			}
			else {
				ChangeShot(GetFarShot(delta));
			}
			base.UpdateAll();
		}

		/// <summary>
		/// Returns the first wide-angle shot in child order whose threshold exceeds the distance; a
		/// wide-angle shot with a negative threshold is the catch-all, and First throws if there is
		/// none. Example: thresholds 5 then 10 with delta 7 give the 10 shot, and delta 12 gives
		/// the catch-all.
		/// </summary>
		private CameraShotBase GetFarShot(float positionDelta) {
			var shot = shots.FirstOrDefault((s) => s.shotSettings.shotType == ShotType.WideAngle && positionDelta < s.shotSettings.distanceThreshold);
			if (shot == null) {
				shot = shots.First((s) => s.shotSettings.shotType == ShotType.WideAngle && s.shotSettings.distanceThreshold < 0);
			}
			return shot;
		}

		public override void TacticChanged() {
			// Effects are cleared only for non-special tactics, so special-move effects keep
			// running.
			if (cameraData.currentTactic != null && !cameraData.currentTactic.Special) {
				cameraData.ClearEffects();
			}
		}

		public void EnableCloseUpShots() {
			enableCloseUpShots = true;
		}

		public void DisableCloseUpShots() {
			enableCloseUpShots = false;
		}

		/// <summary>
		/// Centres the blur on the opponent's head when isUser is true, otherwise on the user
		/// fighter's head, in viewport coordinates running 0 to 1 across the screen.
		/// </summary>
		public override void OnImpactHit(Vector3 position, bool isUser, string tacticId) {
			radialBlurTimer = 6;
			var screenDiff = isUser ? cameraData.opponentFighterView.Head.position : cameraData.userFighterView.Head.position;

			var screenPos = cameraData.fightCamera.WorldToViewportPoint(screenDiff);
			var radialBlur = cameraData.GetPostEffect<RadialBlur>();
			radialBlur.centerScreenPoint.x = screenPos.x;
			radialBlur.centerScreenPoint.y = screenPos.y;
			cameraData.ActivatePostEffect<RadialBlur>();
			radialBlur.blurAmount = new Vector2(0.005f, 0.005f);
		}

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
		#region Forced camera shots

		/// <summary>
		/// An unknown id logs an error and leaves the current forced shot unchanged.
		/// </summary>
		public void SetForcedCameraShot(string id) {
			var shot = shots.FirstOrDefault((s) => s.shotSettings.id == id);
			if (shot == null) {
				Debug.LogError(string.Format("Cannot find shot: {0}", id));
				return;
			}
			ChangeShot(shot);
			forcedCameraShot = shot;
		}

		/// <summary>
		/// Expects a forced shot to be set; its nextShotId, if present, becomes the new forced
		/// shot.
		/// </summary>
		public void ClearForceCameraShot() {
			// If we have a next shot then transition to that, if not clear the forced shot
			if (!string.IsNullOrEmpty(forcedCameraShot.nextShotId)) {
				SetForcedCameraShot(forcedCameraShot.nextShotId);
			}
			else {
				forcedCameraShot = null;
			}
		}

		/// <summary>
		/// Runs when a shot completes, with the same chaining as ClearForceCameraShot.
		/// </summary>
		protected override void OnShotFinished(CameraShotBase source) {
			// If we have a next shot then transition to that, if not clear the forced shot
			if (!string.IsNullOrEmpty(forcedCameraShot.nextShotId)) {
				SetForcedCameraShot(forcedCameraShot.nextShotId);
			}
			else {
				forcedCameraShot = null;
			}
		}

		/// <summary>
		/// Turns off both post effects and leaves snapshot mode.
		/// </summary>
		public void Clear() {
			cameraData.DeactivatePostEffect<RadialBlur>();
			cameraData.DeactivatePostEffect<DarkenEffect>();
			ClearSnapshot();
		}

		#endregion
	}
}
