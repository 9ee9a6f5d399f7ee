/*
 * Moves the menu camera rig between named presets held in a serialized list, and can freeze it
 * behind a snapshot. Each GoTo call looks up a preset by id and, if it differs from the current
 * one, destroys any running tween and plays a flow that eases the shared transform's pose and both
 * cameras' field of view together over the preset's duration. Activate snaps straight to the
 * "mainMenu" preset without tweening, and Deactivate forgets the current preset so the next
 * activation snaps again. StartShakeTween replays the current preset's pose with a positional
 * shake, and snapshot mode hands rendering to a MenuSnapshotCamera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pellabex.Quaneno {
	public class MainMenuCamera : CameraMovement<MainMenuCameraData>, ISnapshotCamera {

		[System.Serializable]
		public class MenuCameraSettings {
			public string id;
			public Vector3 position;
			public Vector3 rotation;
			public float fov;
			public float rotationSpeed;
			public float rotationPeriod;
			public float cameraTweenDuration;
			public GoEaseType easeType;
		}

		[SerializeField]
		private List<MenuCameraSettings> settings;

		[SerializeField]
		private MenuSnapshotCamera snapshotCamera;

		/// <summary>
		/// Preset last applied; null after Deactivate, so the next preset lookup always counts as a
		/// change.
		/// </summary>
		private MenuCameraSettings currentSettings;

		/// <summary>
		/// Running flow, if any; ClearTween destroys it before a new one is built, so two flows
		/// never drive the rig at once.
		/// </summary>
		private GoTweenFlow cameraTween;

		private bool snapshotMode;
		private float time;

		/// <summary>
		/// Time only advances outside snapshot mode.
		/// </summary>
		public override void UpdateAll() {
			if (!snapshotMode) {
				time += Time.deltaTime;
			}
		}

		public override void Apply() {
		}

		public void GoToCustomiseMenuPosition() {
			ApplySettings("customiseMenu");
		}

		public void GoToMainMenuPosition() {
			ApplySettings("mainMenu");
		}

		public void GoToLevelUpViewPosition() {
			ApplySettings("userLevelUpView");
		}

		public void GoToLevelUpClosePosition() {
			ApplySettings("userLevelUpClose");
		}

		public void GoToFighterUnlockedPosition() {
			ApplySettings("fighterUnlocked");
		}

		private void ApplySettings(string id) {
			// First throws InvalidOperationException if no preset has this id, so every id used by
			// the GoTo methods must exist in the list. Asking for the current preset again does
			// nothing and leaves any running tween alone.
			var newSettings = settings.First((s) => s.id == id);
			if (newSettings != currentSettings) {
				currentSettings = newSettings;
				var duration = currentSettings.cameraTweenDuration;
				// The old flow goes before CreateCameraTween, which reads the new preset's fov,
				// position and rotation from currentSettings.
				ClearTween();
				CreateCameraTween(currentSettings.easeType, duration);
				cameraTween.play();
			}
		}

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

		/// <summary>
		/// Builds but does not play a flow of three tweens, all inserted at time 0 so they finish
		/// together after duration seconds: the shared transform's position and rotation, and the
		/// fieldOfView of the fight and effects cameras. currentSettings must already hold the
		/// target preset.
		/// </summary>
		private void CreateCameraTween(GoEaseType ease, float duration) {
			var cameraExtraConfig = new GoTweenConfig();
			cameraExtraConfig.floatProp("fieldOfView", currentSettings.fov);
			cameraExtraConfig.setEaseType(ease);
			// Config for the main camera
			var newCameraConfig = new GoTweenConfig();
			newCameraConfig.position(currentSettings.position);
			newCameraConfig.rotation(currentSettings.rotation);
			newCameraConfig.setEaseType(ease);

			var sharedTween = Go.to(cameraData.sharedCameraTransform, duration, newCameraConfig);
			var fightCameraTween = Go.to(cameraData.fightCamera, duration, cameraExtraConfig);
			var effectsCameraTween = Go.to(cameraData.effectsCamera, duration, cameraExtraConfig);

			cameraTween = new GoTweenFlow();
			// The tween system drops the flow once it ends; cameraTween keeps its reference until
			// the next ClearTween.
			cameraTween.autoRemoveOnComplete = true;
			cameraTween.insert(0,sharedTween);
			cameraTween.insert(0,fightCameraTween);
			cameraTween.insert(0,effectsCameraTween);
		}

		/// <summary>
		/// Shakes around the current preset's pose for duration seconds, so currentSettings must be
		/// set first, as Activate does. The Vector3 built from two values has z at 0, so only x and
		/// y shake, and the pose config gets no ease.
		/// </summary>
		public void StartShakeTween(float duration, float shakeAmount) {
			ClearTween();

			var cameraExtraConfig = new GoTweenConfig();
			cameraExtraConfig.floatProp("fieldOfView", currentSettings.fov);
			cameraExtraConfig.setEaseType(currentSettings.easeType);
			// Config for the main camera
			var newCameraConfig = new GoTweenConfig();
			newCameraConfig.position(currentSettings.position);
			newCameraConfig.rotation(currentSettings.rotation);
			newCameraConfig.shake(new Vector3(shakeAmount, shakeAmount), GoShakeType.Position, 1);

			var sharedTween = Go.to(cameraData.sharedCameraTransform, duration, newCameraConfig);
		    var fightCameraTween = Go.to(cameraData.fightCamera, duration, cameraExtraConfig);
		    var effectsCameraTween = Go.to(cameraData.effectsCamera, duration, cameraExtraConfig);

			cameraTween = new GoTweenFlow();
			cameraTween.autoRemoveOnComplete = true;
			cameraTween.insert(0, sharedTween);
			cameraTween.insert(0, fightCameraTween);
			cameraTween.insert(0, effectsCameraTween);
			cameraTween.play();
		}

		public override void Activate(object data) {
			base.Activate(data);

			// Order: base activation, snapshot camera setup, rotation reset with the shared camera
			// off, then a hard snap to the mainMenu pose.
			snapshotCamera.Activate(cameraData);

			cameraData.sharedCameraTransform.rotation = Quaternion.identity;
			cameraData.EnableSharedCamera(false);

			SnapToMainMenuPosition();
		}

		/// <summary>
		/// Writes the mainMenu pose directly instead of tweening, after leaving snapshot mode. If
		/// mainMenu is already current nothing is reapplied.
		/// </summary>
		private void SnapToMainMenuPosition() {
			ClearSnapshot();
			var newSettings = settings.First((s) => s.id == "mainMenu");
			if (newSettings != currentSettings) {
				currentSettings = newSettings;
				ClearTween();
				cameraData.sharedCameraTransform.position = currentSettings.position;
				cameraData.sharedCameraTransform.rotation = Quaternion.Euler(currentSettings.rotation);
				// The FOV is stored on cameraData and then pushed to the cameras by ApplyAllFOV.
				cameraData.fieldOfView = currentSettings.fov;
				cameraData.ApplyAllFOV();
			}
		}

		public override void Deactivate() {
			base.Deactivate();
			ClearSnapshot();
			// Clearing the preset makes the next Activate's snap always apply mainMenu.
			currentSettings = null;
		}

		private void ClearTween() {
			if (cameraTween != null) {
				cameraTween.destroy();
				cameraTween = null;
			}
		}
	}
}
