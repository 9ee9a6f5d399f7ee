/*
 * Launches a one-versus-one map fight using MapOneVsOneGameController, showing the loading panel
 * first and hiding it after a 0.5 delay once the cutscenes are ready.
 */
using Pellabex.Commands;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Launch a Map Fight 1 vs 1
	/// </summary>
	public class LaunchMapOneVsOneFightCommand : AsyncCommand<FightControllerConfig>
	{
	}

	public class LaunchMapOneVsOneFightCommandHandler : LaunchFightCommandHandler
	{
		public override void Execute(FightControllerConfig config)
		{
			ViewUtils.ShowLoadingPanel(false);
			
			SetupFightController(config, new MapOneVsOneGameController());
		}

		protected override void OnCutscenesInitialised()
		{
			// Base runs first, so the panel is hidden only after the command has completed.
			base.OnCutscenesInitialised();
			
			PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
		}
	}
}
