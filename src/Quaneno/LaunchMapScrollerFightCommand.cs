/*
 * Launches a scroller map fight with a MapScrollerGameController through the shared setup, without
 * touching the loading panel.
 */
using Pellabex.Commands;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Launch a Map Fight Scroller
	/// </summary>
	public class LaunchMapScrollerFightCommand : AsyncCommand<FightControllerConfig>
	{
	}

	public class LaunchMapScrollerFightCommandHandler : LaunchFightCommandHandler
	{
		public override void Execute(FightControllerConfig config)
		{
			SetupFightController(config, new MapScrollerGameController());
		}
	}
}
