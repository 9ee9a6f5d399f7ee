/*
 * Abstract MonoBehaviour base for camera modifiers. Initialise stores the shared CameraData,
 * Activate applies optional override settings and then enables the GameObject, and Deactivate
 * disables it. Subclasses implement UpdateAll and raise ModifierFinished through
 * NotifiyModifierFinished.
 */
using UnityEngine;

namespace Pellabex.Quaneno {
    public abstract class CameraModifier : MonoBehaviour {

        public ModifierSequence sequence;

        //Event
        public delegate void ModifierFinishedEventHandler( CameraModifier source );
        public event ModifierFinishedEventHandler ModifierFinished;

        //Data Required by Modifiers
        protected CameraData cameraData;

        public abstract void UpdateAll();

        public virtual void Deactivate() {
            gameObject.SetActive( false );
        }

        /// <summary>
        /// Override settings are applied before SetActive(true), so they are already in place when
        /// the object's enable callbacks run.
        /// </summary>
        public virtual void Activate( object overrideSettings = null ) {
            ApplyOverrideSettings( overrideSettings );
            gameObject.SetActive( true );
        }

        protected abstract void ApplyOverrideSettings( object overrideSettings );

        public virtual void Initialise( CameraData cameraData ) {
            this.cameraData = cameraData;
        }

        protected void NotifiyModifierFinished() {
            if ( ModifierFinished != null )
                ModifierFinished( this );
        }
    }
}
