/*
 * Drives a fight camera by switching among child CameraShotBase components. Initialize collects
 * every child shot, including inactive ones, initialises each with the shared camera data and
 * deactivates it. ChangeShot swaps the active shot: it moves the ShotFinished subscription, then
 * stops the old shot's modifier and starts the new one's, with each mapped from the Modifier enum
 * to a modifier type. UpdateAll delegates to the current shot, and Apply eases position and
 * look-at toward their final values before applying the transform and field of view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno {
    public abstract class FightCameraBase : CameraMovement<FightCameraData> {

        protected CameraShotBase currentShot;

        protected List<CameraShotBase> shots = new List<CameraShotBase>();

        /// <summary>
        /// currentShot stays null until ChangeShot first runs, so a shot must be chosen before
        /// UpdateAll is called.
        /// </summary>
        public override void UpdateAll() {
            currentShot.UpdateAll();
        }

        // initalise the camera as this camera is being used
        public override void Initialize( object cameraData ) {
            base.Initialize( cameraData );
            
            // Passing true also finds shots on inactive child objects, which matters because every
            // shot is deactivated right after setup.
            CameraShotBase[] camShotBases = GetComponentsInChildren<CameraShotBase>( true );
            foreach ( CameraShotBase c in camShotBases ) {
                shots.Add( c );
                c.Initialise( this.cameraData );
                c.Deactivate();
            }            
        }

        public override void UpdateCameraData() {
            foreach ( CameraShotBase c in shots ) {
                c.UpdateCameraData();
            }
        }

        public override void Apply() {
            //APPLY CAMERA VALUES
            ApplyTransform();
            cameraData.ApplyAllFOV();
        }

        public override void Deactivate() {
            gameObject.SetActive( false );
        }     

        protected void ChangeShot( CameraShotBase newShot ) {
            // Reselecting the shot that is already current returns early, so it is not deactivated
            // and reactivated and its modifier is not restarted.
            if ( newShot == currentShot )
                return;

            if ( currentShot != null ) {
                // Unsubscribing before the swap means a later finished event from the old shot no
                // longer reaches OnShotFinished.
                currentShot.ShotFinished -= OnShotFinished;
                DoStopModifier( currentShot );
                currentShot.Deactivate();
            }

            currentShot = newShot;

            currentShot.ShotFinished += OnShotFinished;
            currentShot.Activate();

            DoStartModifier( currentShot );
        }

        protected virtual void OnShotFinished( CameraShotBase source ) {

        }

        void DoStopModifier( CameraShotBase cameraShot ) {
            if ( cameraShot == null || cameraShot.shotSettings.modifier == Modifier.None )
                return;

            Type modifierType = GetModifierType( cameraShot.shotSettings.modifier );

            DispatchStopModifier( modifierType );
        }

        void DoStartModifier( CameraShotBase cameraShot ) {
            if ( cameraShot == null || cameraShot.shotSettings.modifier == Modifier.None )
                return;

            Type modifierType = GetModifierType( cameraShot.shotSettings.modifier );

            DispatchStartModifier( modifierType );
        }

        /// <summary>
        /// Enum values without a case return null. Modifier.None is filtered out by both callers
        /// before this is reached.
        /// </summary>
        Type GetModifierType( Modifier modifier ) {
            switch ( modifier ) {
                case Modifier.Handicam:
                    return typeof( HandicamModifier );
                case Modifier.Rumble:
                    return typeof( RumbleModifier );
                case Modifier.Shake:
                    return typeof( ShakeModifier );
                default:
                    return null;
            }
        }

        void ApplyTransform() {
            // SmoothDamp uses unscaled delta time, so the camera keeps easing when Time.timeScale
            // is slowed or zero. The damping fields are smooth times in seconds.
            cameraData.currentCameraPosition = Vector3.SmoothDamp( cameraData.currentCameraPosition, cameraData.finalCameraPosition, ref cameraData.cameraPositionVelocity, cameraData.positionDamping, Mathf.Infinity, Time.unscaledDeltaTime );
            cameraData.currentLookAtPosition = Vector3.SmoothDamp( cameraData.currentLookAtPosition, cameraData.finalLookAtPosition, ref cameraData.cameraLookAtVelocity, cameraData.lookAtDamping, Mathf.Infinity, Time.unscaledDeltaTime );

            cameraData.ApplyTransform( true, true );
            cameraData.previousCameraPosition = cameraData.targetCameraPosition;
        }
    }
}
