/*
 * Moves the player into the tournament lobby through a chain of callbacks. Execute stores the
 * fight and fades the screen to black. The fade callback destroys every registered view and loads
 * the arena for the user's rank. The arena callback then opens the TournamentLobby view with the
 * stored fight and fades back in, and completion is reported one frame after the fade-out.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Perform all cleanup and launch of tournament lobby
	/// </summary>
	public class ChangeToTournamentLobbyCommand : AsyncCommand<TournamentFightData> { }

	public class ChangeToTournamentLobbyCommandHandler : AsyncCommandHandler<TournamentFightData>
	{
		[Inject] private ViewRegistry viewRegistry;
		[Inject] private ViewLauncher viewLauncher;
		[Inject] private ArenaManager arenaManager;
		[Inject] private User user;

		private TournamentFightData fight;

		public override void Execute(TournamentFightData fight)
		{
			this.fight = fight;

			ViewUtils.ShowBlackLoadingPanel(true, OnFadeInComplete);
		}

		private void OnFadeInComplete()
		{
			viewRegistry.DestroyAll();

			arenaManager.ArenaLoadComplete += OnArenaLoadComplete;
			arenaManager.SetActiveArena(arenaManager.GetCurrentArenaForRank(user.Fighter.Rank).Id);
		}

		private void OnArenaLoadComplete(string arenaid)
		{
			arenaManager.ArenaLoadComplete -= OnArenaLoadComplete;

			viewLauncher.ChangeView(ViewType.TournamentLobby, fight, false);

			ViewUtils.HideBlackLoadingPanel(true, OnFadeOutComplete);
		}

		private void OnFadeOutComplete()
		{
			PersistentSingleton<CoroutineManager>.Instance.DelayFrame(() => OnComplete(null));
		}
	}
}
