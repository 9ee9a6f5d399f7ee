/*
 * Receives animation events from the crate model. The opening event plays particles, and the
 * opened event is sent up the hierarchy.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class CrateModelAnimationEventReceiver : MonoBehaviour
    {
        [SerializeField] private ParticleSystem openedParticleSystem;
        
        public void Animation_OnCrateOpening()
        {
            // Passing true also plays any child particle systems.
            openedParticleSystem.Play(true);
        }

        public void Animation_OnCrateOpened()
        {
            // Calls Message_OnCrateOpened on every component of this GameObject and its ancestors.
            SendMessageUpwards("Message_OnCrateOpened");
        }
    }
}
