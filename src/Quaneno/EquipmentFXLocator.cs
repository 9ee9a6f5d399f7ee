/*
 * Marks a point on an equipment model where particle effects are attached, and can add extra
 * materials to that model's renderer. It draws a green gizmo so the point can be seen in the
 * editor.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class EquipmentFXLocator : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer equipmentRenderer;
        [SerializeField]
        private Transform particleLocator;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, 0.03f);
        }

        public void Attach(Transform fxTransform, bool setMeshAsEmitter)
        {
            // Parenting with false and zeroing the position puts the effect exactly at this
            // locator.
            fxTransform.SetParent(transform, false);
            fxTransform.localPosition = Vector3.zero;
            if (setMeshAsEmitter)
            {
                // Set our renderer as source for emitters.
                var particleEmitter = fxTransform.GetComponent<ParticleSystem>();
                var shape = particleEmitter.shape;
                shape.meshRenderer = equipmentRenderer;
            }
            else
            {
                if (particleLocator != null)
                {
                    // Uses the optional particle locator's local position but its world rotation;
                    // without one the effect stays at this locator.
                    fxTransform.localPosition = particleLocator.localPosition;
                    fxTransform.rotation = particleLocator.rotation;
                }
            }
        }

        public void AddMaterial(Material material)
        {
            if (equipmentRenderer != null)
            {
                var materials = equipmentRenderer.materials;
                // Grows the material list by one, so two materials become three with the new one
                // at index 2; the grown array is written back to the renderer to take effect.
                System.Array.Resize(ref materials, materials.Length + 1);
                materials[materials.Length - 1] = material;
                equipmentRenderer.materials = materials;
            }
        }
    }
}
