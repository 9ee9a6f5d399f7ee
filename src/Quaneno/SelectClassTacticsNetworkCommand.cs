using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.Signals.Callbacks;
using Zenject;

namespace Pellabex.Quaneno
{
	public class SelectClassTacticsNetworkCommand : NetworkCommand<ClassTacticsWorkingModelSnapshot> { }
}
