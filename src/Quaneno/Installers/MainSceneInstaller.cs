/*
 * A scene installer whose binding step registers nothing in the container.
 */
using Zenject;

namespace Pellabex.Quaneno.Installers
{
    public class MainSceneInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
        }
    }
}
