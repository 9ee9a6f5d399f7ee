/*
 * Frames two fighters by working out where their meshes fall on screen. Initialise or
 * UpdateCameraData caches the two camera targets, their MeshRenderers and the padded half-screen
 * sizes. On each UpdateAll call, every mesh's world bounds are projected to a screen rectangle and
 * merged into one. Depending on the shot settings, that rectangle then drives a look-at point
 * re-projected along a camera ray and a field of view sized to fit; otherwise fixed offsets and a
 * fixed field of view are used. Results go into the shared FightCameraData rather than onto a
 * camera directly.
 */
using UnityEngine;
using System.Collections.Generic;



namespace Pellabex.Quaneno{
	public abstract class CameraShotBase : MonoBehaviour {

		public ShotSettings shotSettings;

		public string nextShotId;

		/// <summary>
		/// Shared camera state; the look-at positions and field of view computed here are written
		/// into it.
		/// </summary>
		protected FightCameraData cameraData;

		/// <summary>
		/// SmoothDamp velocity carried between calls; resetting it would restart the easing from
		/// rest.
		/// </summary>
		protected float cameraFOVVelocity;

		protected float targetFieldOfView;



		private List<GameObject> targets;
		private Vector3 targetLookAtPosition;
		private Vector3 currentLookAtPosition;
		private float vel;
		private Vector3 vel2;
		private float halfWidth;
		private float halfHeight;
		private Rect screenBoundsTotal;
		/// <summary>
		/// One screen rectangle per target, at the same index as targets and targetMeshes.
		/// </summary>
		private Rect[] screenBoundObjects;
		private MeshRenderer[] targetMeshes;



		public event ShotFinishedEventHandler ShotFinished;

		public delegate void ShotFinishedEventHandler(CameraShotBase source);



		/// <summary>
		/// Midpoint between the centres of the user and opponent bounds.
		/// </summary>
		protected Vector3 FighterMidPosition{
			get{
				return (cameraData.UserBounds.center + cameraData.OpponentBounds.center) * 0.5f;
			}
		}

		/// <summary>
		/// Returns early on null data and leaves targets unset, so UpdateAll needs a prior
		/// Initialise with non-null data.
		/// </summary>
		public virtual void Initialise(FightCameraData cameraData){

			this.cameraData = cameraData;

			if(cameraData == null)
				return;

			targets = new List<GameObject>();
			targets.Add(cameraData.userFighterView.cameraTarget.gameObject);
			targets.Add(cameraData.opponentFighterView.cameraTarget.gameObject);

			halfWidth = Screen.width*0.5f - shotSettings.paddingWidth;
			halfHeight = Screen.height*0.5f - shotSettings.paddingHeight;
			screenBoundObjects = new Rect[targets.Count];
			screenBoundsTotal = new Rect();

			targetMeshes = new MeshRenderer[targets.Count];
			for(int i = 0; i < targets.Count; i++){
						targetMeshes[i] = targets[i].GetComponent<MeshRenderer>();
					}
		}

		/// <summary>
		/// Rebuilds the same cached lists from the current cameraData, which must already be set.
		/// </summary>
		public virtual void UpdateCameraData(){


			targets = new List<GameObject>();
			targets.Add(cameraData.userFighterView.cameraTarget.gameObject);
			targets.Add(cameraData.opponentFighterView.cameraTarget.gameObject);

			halfWidth = Screen.width*0.5f - shotSettings.paddingWidth;
			halfHeight = Screen.height*0.5f - shotSettings.paddingHeight;
			screenBoundObjects = new Rect[targets.Count];
			screenBoundsTotal = new Rect();

			targetMeshes = new MeshRenderer[targets.Count];
			for(int i = 0; i < targets.Count; i++){
				targetMeshes[i] = targets[i].GetComponent<MeshRenderer>();
			}
		}

		public virtual void UpdateAll(){

			// Seeding min with MaxValue and max with MinValue lets the first target's rectangle
			// replace them outright.
			screenBoundsTotal.min = new Vector2(float.MaxValue, float.MaxValue);
			screenBoundsTotal.max = new Vector2(float.MinValue, float.MinValue);

			for (int i = 0; i < targets.Count; i++) {

				Bounds localBounds = targetMeshes[i].bounds;

				Rect screenBounds = GetScreenBounds(localBounds);

				screenBoundObjects[i] = screenBounds;

				Vector2 min = screenBoundsTotal.min;
				Vector2 max = screenBoundsTotal.max;

				min.x = Mathf.Min(min.x, screenBounds.min.x);
				min.y = Mathf.Min(min.y, screenBounds.min.y);
				max.x = Mathf.Max(max.x, screenBounds.max.x);
				max.y = Mathf.Max(max.y, screenBounds.max.y);

				screenBoundsTotal.min = min;
				screenBoundsTotal.max = max;
			}

			if(shotSettings.adjustLookAt)
				SetLookAt();
			else
				cameraData.finalLookAtPosition = cameraData.targetLookAtPosition = TargetLookAtPosition(shotSettings.targetLookAtPositionOffset, FighterMidPosition);


			if(shotSettings.adjustFieldOfView)
				SetFieldOfView();
			else
				SetCameraFieldOfViewSmoothed(shotSettings.fieldOfView, shotSettings.fieldOfViewDamping);

		}


		/// <summary>
		/// Casts a ray through the centre of the combined screen rectangle and takes the point on
		/// it at the camera's distance from the fighter midpoint. For example, with the camera 10
		/// units from the midpoint, the point lies 10 units along the ray.
		/// </summary>
		private void SetLookAt(){

			Vector3 targetWorldPos = screenBoundsTotal.center;
			targetWorldPos.z = cameraData.fightCamera.farClipPlane;

			Ray ray = cameraData.fightCamera.ScreenPointToRay(targetWorldPos);

			Vector3 offset = FighterMidPosition - cameraData.currentCameraPosition;
			Vector3 offsetNormalized = offset.normalized;
			float targetDotResult = Vector3.Dot(offsetNormalized, ray.direction);

			// A negative dot means the ray points away from the fighters, so it is reversed.
			if(targetDotResult < 0){
				ray = new Ray(ray.origin, ray.direction* -1);
			}

			targetLookAtPosition = ray.GetPoint(offset.magnitude);

			cameraData.finalLookAtPosition = cameraData.targetLookAtPosition = targetLookAtPosition + shotSettings.targetLookAtPositionOffset;
		}

		private void SetFieldOfView(){

			halfWidth = Screen.width*0.5f - shotSettings.paddingWidth;
			halfHeight = Screen.height*0.5f - shotSettings.paddingHeight;

			Vector2 screenCentre = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
			Vector2 bottomLeft = screenBoundsTotal.min - screenCentre;
			Vector2 topRight = screenBoundsTotal.max - screenCentre;

			// Each value is how far the combined bounds reach past the padded half-screen, scaled
			// by that half-size, so 1 means an edge sits on the padding. With width 1920 and
			// padding 60, halfWidth is 900, and bounds from x 360 to 1560 give 0.667 on both
			// sides.
			Vector2 clipMin = new Vector2(bottomLeft.x / -halfWidth, bottomLeft.y / -halfHeight);
			Vector2 clipMax = new Vector2(topRight.x / halfWidth, topRight.y / halfHeight);

			
			// Per axis, keeps whichever side reaches furthest toward or past the padding.
			Vector2 clipUsed = Vector2.Max(clipMin, clipMax);

			float largestClipValue = Mathf.Max(clipUsed.x, clipUsed.y);
			
			Camera cam = cameraData.fightCamera;
			// Height of the current view at the near plane; it is scaled by the clip value and
			// turned back into an angle, so the near plane distance cancels out. With a field of
			// view of 60 and a largest clip of 0.5, tan 30° is 0.577, halved it is 0.289, and
			// 2·atan(0.289) gives about 32.2.
			float localHeight = 2.0f * cam.nearClipPlane * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float clipDistance = localHeight * largestClipValue;
			
			float fov = 2.0f * Mathf.Atan(clipDistance * 0.5f / cam.nearClipPlane) * Mathf.Rad2Deg;
			
			// Keeps the fitted value inside the shot's allowed range before easing toward it.
			targetFieldOfView = Mathf.Clamp(fov, shotSettings.minFieldOfView, shotSettings.maxFieldOfView);
			
			SetCameraFieldOfViewSmoothed(targetFieldOfView, shotSettings.fieldOfViewDamping);
		}

		/// <summary>
		/// Projects all eight corners of the axis-aligned box and keeps the extreme screen x and y.
		/// </summary>
		Rect GetScreenBounds(Bounds localBounds){

			Rect screenBounds = new Rect();
			screenBounds.min = new Vector2(float.MaxValue, float.MaxValue);
			screenBounds.max = new Vector2(float.MinValue, float.MinValue);

			DetermineScreenBoundExtents(localBounds.min, ref screenBounds);
			DetermineScreenBoundExtents(localBounds.max, ref screenBounds);

			DetermineScreenBoundExtents(new Vector3(localBounds.max.x, localBounds.min.y, localBounds.min.z), ref screenBounds);
			DetermineScreenBoundExtents(new Vector3(localBounds.min.x, localBounds.max.y, localBounds.min.z), ref screenBounds);
			DetermineScreenBoundExtents(new Vector3(localBounds.min.x, localBounds.min.y, localBounds.max.z), ref screenBounds);
			DetermineScreenBoundExtents(new Vector3(localBounds.max.x, localBounds.max.y, localBounds.min.z), ref screenBounds);
			DetermineScreenBoundExtents(new Vector3(localBounds.min.x, localBounds.max.y, localBounds.max.z), ref screenBounds);
			DetermineScreenBoundExtents(new Vector3(localBounds.max.x, localBounds.min.y, localBounds.max.z), ref screenBounds);

			return screenBounds;
		}

		/// <summary>
		/// WorldToScreenPoint gives pixel coordinates; only x and y are used, and depth is ignored.
		/// </summary>
		void DetermineScreenBoundExtents(Vector3 point, ref Rect screenBounds){
			Vector3 screenPoint = cameraData.fightCamera.WorldToScreenPoint(point);

			Vector2 min = screenBounds.min;
			Vector2 max = screenBounds.max;

			min.x = Mathf.Min(screenBounds.min.x, screenPoint.x);
			min.y = Mathf.Min(screenBounds.min.y, screenPoint.y);
			max.x = Mathf.Max(screenBounds.max.x, screenPoint.x);
			max.y = Mathf.Max(screenBounds.max.y, screenPoint.y);

			screenBounds.min = min;
			screenBounds.max = max;
		}

		/// <summary>
		/// Unscaled delta time keeps the easing moving when the time scale is changed; the speed is
		/// capped at 1000 per second.
		/// </summary>
		protected void SetCameraFieldOfViewSmoothed(float targetFov, float damping){
			
			cameraData.fieldOfView = Mathf.SmoothDamp(cameraData.fieldOfView, targetFov, ref cameraFOVVelocity, damping, 1000f, Time.unscaledDeltaTime);
		}

		/// <summary>
		/// Raises the midpoint to a height of at least 1 before adding the offset; for example, a y
		/// of 0.4 becomes 1.
		/// </summary>
		protected Vector3 TargetLookAtPosition(Vector3 targetLookAtPositionOffset, Vector3 midPosition){

			if(midPosition.y < 1){
				midPosition.y = 1;
			}

			return targetLookAtPositionOffset + midPosition;
		}

		/// <summary>
		/// Keeps only the midpoint's x and places the camera on a horizontal circle around it, with
		/// the angle in radians. For example, an angle of 0 and a distance of 5 give (x, 0, 5) plus
		/// the offset.
		/// </summary>
		protected Vector3 TargetCameraPosition(Vector3 targetCameraPositionOffset, Vector3 midPosition, float rotationAngle, float cameraToTargetDistance){

			midPosition.y = 0;
			midPosition.z = 0;

			return targetCameraPositionOffset + midPosition + new Vector3(Mathf.Sin(rotationAngle)*cameraToTargetDistance, 0, Mathf.Cos(rotationAngle)*cameraToTargetDistance);

		}


		public virtual void Deactivate(){
			gameObject.SetActive(false);
		}

		public virtual void Activate(){
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Raises the event only when it has subscribers.
		/// </summary>
		protected void OnShotFinished(){
			if (ShotFinished != null) {
				ShotFinished (this);
			}
		}

		/// <summary>
		/// Treated as arrived once within 0.1 units of the final camera position.
		/// </summary>
		protected bool PositionMovementFinished{
			get{
				return (cameraData.finalCameraPosition - cameraData.currentCameraPosition).magnitude < 0.1f;
			}
		}

		/// <summary>
		/// Same 0.1-unit arrival test, applied to the look-at point.
		/// </summary>
		protected bool LookAtMovementFinished{
			get{
				return (cameraData.finalLookAtPosition - cameraData.currentLookAtPosition).magnitude < 0.1f;
			}
		}
	}
}
