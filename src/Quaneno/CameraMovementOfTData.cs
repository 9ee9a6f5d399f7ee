/*
 * Typed base that casts the Initialize argument to TData with as, so any other type leaves
 * cameraData null.
 */
namespace Pellabex.Quaneno
{
    public abstract class CameraMovement<TData> : CameraMovement where TData : CameraData
    {
        protected TData cameraData;

        public override void Initialize( object cameraData )
        {
            this.cameraData = cameraData as TData;
        }
    }
}
