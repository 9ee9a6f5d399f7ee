/*
 * Launches a tutorial fight with a TutorialGameController. The loading panel is shown before setup
 * and hidden by a delayed coroutine (0.5) started after the base cutscene handler has completed
 * the command.
 */
using Pellabex.Analytics;
using Pellabex.Commands;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Launches a Tutorial Fight
	/// </summary>
	public class LaunchTutorialFightCommand : AsyncCommand<FightControllerConfig> { }

	public class LaunchTutorialFightCommandHandler : LaunchFightCommandHandler
	{
		public override void Execute(FightControllerConfig config)
		{
			ViewUtils.ShowLoadingPanel(false);
			
			SetupFightController(config, new TutorialGameController());
		}

		protected override void OnCutscenesInitialised()
		{
			base.OnCutscenesInitialised();
			
			PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
		}
	}
}
