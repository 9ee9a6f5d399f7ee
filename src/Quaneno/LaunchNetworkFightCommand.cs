using Pellabex.Commands;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Launches a Network Fight (used for both Battle and Tournament).
	/// </summary>
	public class LaunchNetworkFightCommand : AsyncCommand<FightControllerConfig> { }

	public class LaunchNetworkFightCommandHandler : LaunchFightCommandHandler
	{
		/// <summary>
		/// One handler serves both Battle and Tournament fights, using a network game controller.
		/// </summary>
		public override void Execute(FightControllerConfig config)
		{
			SetupFightController(config, new NetworkGameController());
		}
	}
}
