/*
 * Command whose only payload is a fight controller configuration.
 */
namespace Pellabex.Quaneno
{
	using Zenject.Commands;

	public class ChangeToReconnectLobbyCommand : Command<FightControllerConfig>
	{

	}
}
