/*
 * Launches a playback fight by passing a new PlaybackGameController to the shared fight setup; no
 * loading panel is shown.
 */
using Pellabex.Commands;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Launches a Playback Fight
	/// </summary>
	public class LaunchPlaybackFightCommand : AsyncCommand<FightControllerConfig> { }

	public class LaunchPlaybackFightCommandHandler : LaunchFightCommandHandler
	{
		public override void Execute(FightControllerConfig config)
		{
			SetupFightController(config, new PlaybackGameController());
		}
	}
}
