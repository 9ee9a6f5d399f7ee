/*
 * Immutable options for NormalCamera.Activate: snap to the fixed shot, and allow close-ups.
 */
namespace Pellabex.Quaneno
{
    public class NormalCameraSetup {
        public NormalCameraSetup(bool snap, bool allowCloseUps = true) {
            Snap = snap;
            AllowCloseUps = allowCloseUps;
        }

        public bool Snap { get; private set; }

        public bool AllowCloseUps { get; private set; }
    }
}
