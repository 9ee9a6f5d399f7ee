/*
 * Network command whose payload is a ClassTacticsWorkingModelSnapshot.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Zenject;

namespace Pellabex.Quaneno
{
	public class SelectClassTacticsNetworkCommand : NetworkCommand<ClassTacticsWorkingModelSnapshot> { }
}
