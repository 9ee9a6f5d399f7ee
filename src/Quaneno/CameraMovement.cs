/*
 * Base for camera behaviours that a controller switches on and off. Initialize hands in the shared
 * data, Activate and Deactivate toggle the GameObject, and UpdateAll and Apply carry each frame's
 * work. Events ask listeners to switch to another movement or to start or stop a modifier, and
 * each Dispatch method raises its event only when it has subscribers.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno {
	public abstract class CameraMovement : MonoBehaviour
	{		

		//Initialise Data Object -- For storing one-time use parameters
		public abstract void Initialize( object cameraData );

		public virtual void Activate( object data ) {
			gameObject.SetActive( true );
		}

		public virtual void UpdateCameraData() {

		}

		public virtual void Deactivate() {
			gameObject.SetActive( false );
		}

		/// <summary>
		/// nextCameraMovement names the movement type to switch to, and data is handed to listeners
		/// unchanged as that movement's setup.
		/// </summary>
		public delegate void MovementCompleteEventHandler( object source, Type nextCameraMovement, object data );
		public event MovementCompleteEventHandler MovementComplete;

		public delegate void StartModifierEventHandler( CameraMovement source, Type modifierType, object settingsOverride );
		public event StartModifierEventHandler StartModifier;

		protected void DispatchMovementCompleteEvent( Type nextCameraMovementType, object data ) {
			if ( MovementComplete != null )
				MovementComplete( this, nextCameraMovementType, data );
		}

		protected void DispatchStartModifier( Type modifierType, object settingsOverride = null ) {
			if ( StartModifier != null )
				StartModifier( this, modifierType, settingsOverride );
		}

		public delegate void StopModifierEventHandler( CameraMovement source, Type modifierType );
		public event StopModifierEventHandler StopModifier;

		protected void DispatchStopModifier( Type modifierType ) {
			if ( StopModifier != null )
				StopModifier( this, modifierType );
		}

		public abstract void UpdateAll();

		//Apply Camera updates -- WORLD SPACE
		public abstract void Apply();

		//OnDebugDraw - Data to Display
		public virtual void OnDebugDraw ()
		{
			
		}
		
		public virtual void OnDrawGizmos() {

		}

		public virtual void OnImpactHit (Vector3 position, bool isUser, string tacticId)
		{
		}

		public virtual void TacticChanged()
		{
		}

		public virtual void CancelCamera() {
			// Requests a switch to NormalCamera through MovementComplete and passes a
			// NormalCameraSetup as its data.
			DispatchMovementCompleteEvent(typeof(NormalCamera), new NormalCameraSetup(false, true));
		}
	}
}
