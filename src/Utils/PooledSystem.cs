/*
 * Base component for objects that are handed out, released and reused in place of being recreated.
 * Init records the path, the type and the local position and scale at that moment, and Reset later
 * restores those values, so Init must run before the first Reset. InUse is set true by Init and
 * Reset and false by Release and OnDestroy.
 */
using System;
using UnityEngine;

namespace Pellabex.Utils
{
    public abstract class  PooledSystem : MonoBehaviour {
        public string Path { get; protected set; }

        public PooledSystemType PooledSystemType { get; protected set; }
        public bool InUse { get; protected set; }

        protected Vector3 originalLocalPosition;
        protected Vector3 originalLocalScale;
        protected bool destroyed;

        public bool IsDestroyed
        {
            get
            {
                // Unity's overloaded equality reports a destroyed object as null even while the C#
                // reference is still held, so this turns true after Dispose takes effect.
                return this.gameObject == null || this.gameObject.Equals(null);
            }
        }

        public virtual void Init(string path, PooledSystemType pooledSystemType)
        {
            this.Path = path;
            this.PooledSystemType = pooledSystemType;
            this.InUse = true;
            // Captured only here, so every later Reset returns to the pose from the first Init
            // rather than to the pose from the last use.
            originalLocalPosition = this.transform.localPosition;
            originalLocalScale = this.transform.localScale;
        }

        public virtual void Reset(Transform parent)
        {
            Activate();
            // Runs after Activate, so the object is already active when it is moved under the new
            // parent.
            SetParentAndResetLocalTransform(parent);
            this.InUse = true;
        }

        public void SetParentAndResetLocalTransform(Transform parent)
        {
            this.transform.SetParent(parent);
            this.transform.localPosition = originalLocalPosition;
            this.transform.localScale = originalLocalScale;
        }
        public virtual void Release()
        {
            this.InUse = false;
        }

        public virtual void OnDestroy()
        {
            this.InUse = false;
            destroyed = true;
        }

        public virtual void Update()
        {

        }

        public virtual void Stop()
        {

        }

        public void Activate()
        {
            this.gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);
        }

        public void Dispose()
        {
            // Unity destroys the object at the end of the frame, and OnDestroy then clears InUse.
            Destroy(this.gameObject);
        }
    }
}
