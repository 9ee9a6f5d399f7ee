/*
 * Zenject command that also declares a separate queued execution entry point.
 */
using Zenject.Commands;

namespace Pellabex.Commands
{
	public interface INetworkCommand : ICommand
	{
		void ExecuteQueued();
	}
}
