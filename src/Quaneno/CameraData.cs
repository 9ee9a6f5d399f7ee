/*
 * Holds the fight camera's shared state that camera movements read and write: current, target and
 * final positions, look-at points, rotation and field of view, plus the two cameras, the shared
 * transform and a list of post effects. A movement sets the current fields, then ApplyTransform
 * and ApplyAllFOV push them onto the shared transform and both cameras. The shared camera can be
 * switched off with a lock that makes later non-forced enables do nothing. Post effects are looked
 * up by their exact runtime type.
 */
using Pellabex.Effects;
using UnityEngine;
using System;
using System.Collections.Generic;
using Pellabex.Quaneno;

namespace Pellabex.Quaneno {
    public abstract class CameraData {
        public Vector3 currentLookAtPosition;
        public Quaternion currentCameraRotation;
        public Vector3 currentCameraPosition;
        public Vector3 targetLookAtPosition;
        public Vector3 finalLookAtPosition;
        public Vector3 finalCameraPosition;
        public Vector3 previousCameraPosition;
        public Vector3 targetCameraPosition;
        public float fieldOfView;
        public Camera fightCamera;
        public Camera effectsCamera;
        public Transform sharedCameraTransform;
        public List<IPostEffect> postEffects;

        /// <summary>
        /// Set by DisableSharedCamera. While it is true, EnableSharedCamera returns early unless
        /// forced, and any enable that gets through clears it.
        /// </summary>
        private bool lockedEnable;

        public void DisableSharedCamera( bool locked = false )
        {
            lockedEnable = locked;
            sharedCameraTransform.gameObject.SetActive( false );
        }

        public void EnableSharedCamera( bool force = false )
        {
            if(lockedEnable && !force)
            {
                return;
            }
            lockedEnable = false;
            if(sharedCameraTransform != null)
            {
                sharedCameraTransform.gameObject.SetActive( true );
            }
        }

        public void ApplyAllFOV()
        {
            // Clamps the value to at least 1 degree and writes it back, so the field and both
            // cameras agree.
            fieldOfView = Math.Max( 1, fieldOfView );
            fightCamera.fieldOfView = fieldOfView;
            effectsCamera.fieldOfView = fieldOfView;
        }

        public void ApplyTransform( bool useLookAt = true, bool clampPosition = true )
        {
			if(clampPosition)
			{
				// Only the horizontal distance from the origin counts; height is ignored. Example:
				// (14, 2, 0) gives 196 > 49, so the scale is sqrt(49/196) = 0.5 and the result is
				// (7, 2, 0), inside a radius of 7.
				float distSqr = currentCameraPosition.x * currentCameraPosition.x + currentCameraPosition.z * currentCameraPosition.z;
				if(distSqr > MAX_DIST_SQR)
				{
					float newScale = Mathf.Sqrt(MAX_DIST_SQR / distSqr);
					// Scales x and z in place, so the clamped position stays in
					// currentCameraPosition for later frames.
					currentCameraPosition.Scale(new Vector3(newScale, 1, newScale));
				}
			}

            sharedCameraTransform.position = currentCameraPosition;
            if(useLookAt)
            {
                sharedCameraTransform.LookAt( currentLookAtPosition );
            } else {
                sharedCameraTransform.rotation = currentCameraRotation;
            }
        }

        public T GetPostEffect<T>() where T : class, IPostEffect
        {
            // Matches the exact runtime type, so a subclass of T is not found. Returns null when
            // no entry matches, and the Activate and Deactivate variants then do nothing.
            IPostEffect temp = postEffects.Find( e => e.GetType() == typeof( T ) );
            return temp as T;
        }

        public void ActivatePostEffect<T>() where T : class, IPostEffect
        {
            IPostEffect temp = postEffects.Find( e => e.GetType() == typeof( T ) );
            temp?.Enable();
        }

        public void DeactivatePostEffect<T>() where T : class, IPostEffect
        {
            IPostEffect temp = postEffects.Find( e => e.GetType() == typeof( T ) );
            temp?.Disable();
        }

        public void ClearEffects()
        {
            postEffects.ForEach( e => e.Clear() );
        }

        public void DisableAllEffects()
        {
            postEffects.ForEach( e => e.Disable() );
        }

		/// <summary>
		/// Turns the transform directly without changing currentLookAtPosition, so the next
		/// ApplyTransform with useLookAt overwrites it.
		/// </summary>
		public void LookAt(Vector3 position)
		{
			sharedCameraTransform.LookAt(position);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			sharedCameraTransform.RotateAround(point, axis, angle);
		}

		const float MAX_DIST_SQR = 49F;
    }
}
