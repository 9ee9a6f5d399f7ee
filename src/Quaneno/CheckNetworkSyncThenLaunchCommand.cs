/*
 * Saves any unsaved tactics or customisation edits to the server before a launch continues.
 * Execute queues a save only for each working model whose HasChanged is set, then waits on the
 * NetworkCommandQueue. Each failure callback sets hasErrors and shows an error popup, and the
 * final callback turns that flag into OnError or OnComplete.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Checks with the server that we have up to date information. Optionally saves changes back to the server
	/// and exits with an error state if we fail.
	/// </summary>
	public class CheckNetworkSyncThenLaunchCommand : AsyncCommand { }

	public class CheckNetworkSyncThenLaunchCommandHandler : AsyncCommandHandler
	{
		[Inject] private SelectClassTacticsNetworkCommand selectClassTacticsNetworkCommand;
		[Inject] private SelectCustomisationNetworkCommand selectCustomisationNetworkCommand;
		[Inject] private ClassTacticsWorkingModel classTacticsWorkingModel;
		[Inject] private CustomiseWorkingModel customiseWorkingModel;
		[Inject] private NetworkCommandQueue networkCommandQueue;
		[Inject] private PopupFactory popupFactory;
		
		private bool hasErrors;
		
		protected override bool LockableCommand => true;

		public override void Execute()
		{
			// Reset on every run, because the field outlives a single execution.
			hasErrors = false;

			if (classTacticsWorkingModel.HasChanged)
			{
				selectClassTacticsNetworkCommand.Execute(null, OnTacticFailure, classTacticsWorkingModel.Snapshot());
			}
			if (customiseWorkingModel.HasChanged)
			{
				selectCustomisationNetworkCommand.Execute(null, OnCustomisationFailure, customiseWorkingModel.Snapshot());
			}

			// This checks the whole queue, so commands queued elsewhere are waited for too; with
			// nothing queued the result is reported at once.
			if (networkCommandQueue.HasQueuedCommands)
			{
				networkCommandQueue.AddCompleteCallback(OnAllCommandsComplete);
			}
			else
			{
				OnAllCommandsComplete();
			}
		}
		
		private void OnTacticFailure(ServerError obj)
		{
			hasErrors = true;
			
			popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title",
				"error_unable_to_save_tactics","ok", null, string.Empty, null, true));
		}

		private void OnCustomisationFailure(ServerError obj)
		{
			hasErrors = true;
			
			popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title",
				"error_unable_to_save_customisations","ok", null, string.Empty, null, true));
		}

		private void OnAllCommandsComplete()
		{
			if (hasErrors)
			{
				OnError();
			}
			else
			{
				OnComplete(null);
			}
		}
	}
}
