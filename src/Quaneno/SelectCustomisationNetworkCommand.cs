/*
 * Network command carrying a customisation snapshot; declares no own members.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Zenject;

namespace Pellabex.Quaneno
{
    public class SelectCustomisationNetworkCommand : NetworkCommand<CustomiseWorkingModelSnapshot>
    {

    }
}
