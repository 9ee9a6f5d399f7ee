/*
 * Drives an online fight whose inputs come from the server: local tactics and emotes are sent out,
 * and FightUpdate messages arriving in NetworkManagerOnFightClientMessage are queued by
 * ProcessFightUpdateMessage for GetUpdates to hand to the fight. Each real update is followed by a
 * run of null placeholders, so the fight can keep advancing between updates and catches up when
 * the next one arrives. While validating, which runs from FightStart to FightComplete, Update
 * periodically reports the fight state. The last round sends the round results and log to the
 * server, and its FightComplete reply builds Result. FinalizeAll closes the client and removes
 * both handlers added in Initialize.
 */
namespace Pellabex.Quaneno
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Pellabex.Utils;
	using Pellabex.UI;
	using Pellabex.Audio;
	using Pellabex.Quaneno.Net;
	using Pellabex.Quaneno.Installers;
	using Zenject;

	using Pellabex.Quaneno.Enjin;
	using Pellabex.Quaneno.Model;

	public class NetworkGameController : GameController
	{
		/// <summary>
		/// Null placeholders, handed out one per GetUpdates call while no server update is waiting.
		/// </summary>
		private Queue<FightUpdateMessage> fillBuffer;
		/// <summary>
		/// Server updates, together with the placeholders flushed ahead of them, all handed out on
		/// the next GetUpdates call.
		/// </summary>
		private Queue<FightUpdateMessage> networkBuffer;

		private FightResult result;

		/// <summary>
		/// Text record of the commands and tactics received, sent along with the final results.
		/// </summary>
		private string gameLog;
		
		/// <summary>
		/// Number of placeholders queued after each server update; see Initialize for the value.
		/// </summary>
		private int fill_frames;

		private int validationFrameCount;
		private int validationFrameIndex;

		private bool validating;

		[Inject]
		private ChangeViewCommand changeViewCommand;

		[Inject]
		private PopupFactory popupFactory;

		private bool fightStateCommandEnabled;
		
		public NetworkGameController()
		{
			// Fills the [Inject] fields; the disconnect handler relies on popupFactory.
			GlobalCompositionHelper.Inject(this);
			
			// Read once here, so a change to this setting only affects controllers created
			// afterwards.
			fightStateCommandEnabled = ConfigManager.GetConfig<bool>("fight_state_command_enabled");
			
			ExitEnabled = false;

			networkBuffer = new Queue<FightUpdateMessage>();
			fillBuffer = new Queue<FightUpdateMessage>();

			result = new FightResult();
		}

		private void NetworkManager_OnFightClientDisconnect()
		{
			if(InGame)
			{
				// The error popup appears only when the connection drops before FightStart; once
				// validating, the client exits without it. Either way the exit is forced.
				if(!validating)
				{
					popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data(
						KeyExtensions.ToLocale("fight_start_error_title"),
						KeyExtensions.ToLocale("fight_start_error_content"),
						KeyExtensions.ToLocale("ok"),
						null));
				}
				fightController.UngracefulExit();
			}
		}
		
		public override void AddRequest(string tacticId)
		{
			if(fightController.fight.State == Enjin.FightState.Fighting)
			{
				NetworkManager.SendFightTacticMessage(tacticId);
			}
		}
		
		public override void Initialize(FightController fightController)
		{
			base.Initialize(fightController);

			// The fight-start event is not raised for cooperative fights.
			if(!fightController.IsCooperative)
			{
				LaunchFightStartRequestedEvent();
			}

			gameLog = string.Empty;

			// For example, a NetworkTickFrequency of 10 gives 60 / 10 - 1 = 5 placeholders after
			// each update, and a frequency above 30 gives 0.
			fill_frames = (60 / Global.NetworkTickFrequency) - 1;

			NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
			NetworkManager.OnFightClientDisconnect += NetworkManager_OnFightClientDisconnect;

			// Init synchronize the replay with message history
			object syncData = fightController.GetCustomData();

			if(syncData is FightInitSyncMessage)
			{
				FightInitSyncMessage fightInitSyncData = syncData as FightInitSyncMessage;

				// Rebuilds one update for each past frame from the sync message, gathering every
				// user's tactics stamped with that frame, and queues each one like a live update.
				// Only the last run of placeholders stays in fillBuffer and everything else ends
				// up in networkBuffer, so the first GetUpdates call returns the whole backlog at
				// once.
				for(int f = 0; f < fightInitSyncData.frame; f++)
				{
					List<FightUserTacticData> tactics = new List<FightUserTacticData>();

					for(int u = 0; u < fightInitSyncData.users.Length; u++)
					{
						for(int t = 0; t < fightInitSyncData.users[u].tactics.Length; t++)
						{
							if(fightInitSyncData.users[u].tactics[t].frame == f)
							{
								FightUserTacticData tacticData = new FightUserTacticData();
								tacticData.id = fightInitSyncData.users[u].id;
								tacticData.tactics = fightInitSyncData.users[u].tactics[t].tactics;
								tactics.Add(tacticData);
							}
						}
					}

					FightUpdateMessage fm = new FightUpdateMessage();
					fm.data = tactics.ToArray();

					ProcessFightUpdateMessage(fm);
				}

				// Disable all sound events during fillBuffer time so game gets in synch ASAP
				AudioManager.DisableEvents();
			}

			// Number of Update calls between state reports while validating.
			validationFrameCount = ConfigManager.GetConfig<int>("fight_state_tick_interval");

			validationFrameIndex = 0;
		}
		
		public override List<FightUpdateMessage> GetUpdates()
		{
			// Returns every waiting server update with the placeholders flushed ahead of it;
			// failing that, a single placeholder; and null once both queues are empty, until the
			// server sends more.
			List<FightUpdateMessage> l = new List<FightUpdateMessage>();

			if(networkBuffer.Count > 0)
			{
				l.AddRange(networkBuffer);
				networkBuffer.Clear();

				return l;
			}
			else if(fillBuffer.Count > 0)
			{
				l.Add(fillBuffer.Dequeue());
				return l;
			}

			return null;
		}
		
		private void NetworkManagerOnFightClientMessage(ServerCommand command, object data = null)
		{
			switch(command)
			{
				case ServerCommand.FightInit:
					gameLog += "FightInit\n";
					Debug.Log("OnFightClientMessage: FightInit");
				break;
				
				case ServerCommand.FightStart:
					gameLog += "FightStart\n";
					validating = true;
				break;
				
				case ServerCommand.FightUpdate:
					ProcessFightUpdateMessage(data as FightUpdateMessage);
				break;
				
				case ServerCommand.FightComplete:

					FightCompleteMessage fightMessage = data as FightCompleteMessage;
					// Result and the reward updates happen only when the server reports the fight
					// both validated and saved; otherwise the validation error is shown. In both
					// cases the fight is marked over and validating stops.
					if(fightMessage.validated && fightMessage.saved)
					{
						Result = new FightResultData(new FightCompleteResult(GetWinnerIndex(fightMessage), fightMessage, IsTournamentFight, result), fightMessage.user.fighter.id);
						Global.User.UpdateRewards(fightMessage.rewards);
						Global.User.UpdateVictoryPoints(fightMessage.victoryRewardPoints);
						if(!string.IsNullOrEmpty(fightMessage.victoryRewardDate))
						{
							Global.User.UpdateVictoryRewardDate(fightMessage.VictoryRewardUtcDateTime);
						}
					}
					else
					{
						fightController.ShowFightValidationError();
					}

					gameLog += "FightComplete";

					InGame = false;
					validating = false;

				break;
				
				case ServerCommand.FightEmote:
					FightEmoteMessage emoteMessage = data as FightEmoteMessage;
					fightController.ShowEmote(emoteMessage.userId, emoteMessage.emoteId);
					AudioManager.TriggerAudioEvent("fightEmote", emoteMessage.emoteId);
				break;
				
				case ServerCommand.FightUserIn:

					fightController.ProcessFightUserInMessage(data as FightUserInOutMessage);

				break;
				
				case ServerCommand.FightUserOut:

					fightController.ProcessFightUserOutMessage(data as FightUserInOutMessage);

				break;
				
				case ServerCommand.Maintenance:

					ExitEnabled = true;
					fightController.ExitFight();

				break;
				// Commands not handled above are appended to gameLog.
				default: gameLog = gameLog + "Unknown command: " + command;
                    break;
			}
		}

		/// <summary>
		/// Counts the per-round result codes and returns the side that won more rounds, or -1 on a
		/// tie. Each code must be 0, 1 or 2; code 2 is counted but never compared. Codes 0, 1, 0
		/// give counts of 2 and 1 and return 0, while codes 0, 1, 2 give 1 and 1 and return -1.
		/// </summary>
		private int GetWinnerIndex(FightCompleteMessage message)
		{
			int[] playerResults = new int[3];

			if(message != null && message.results != null)
			{
				for(int i = 0; i < message.results.Length; i++)
				{
					playerResults[message.results[i].result]++;
				}
			}

			if(playerResults[0] > playerResults[1])
			{
				return 0;
			}
			else if(playerResults[1] > playerResults[0])
			{
				return 1;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// With five placeholders, update U1 leaves networkBuffer holding U1 and fillBuffer holding
		/// five nulls. If two nulls are consumed before U2 arrives, the three left are moved ahead
		/// of U2, and the next GetUpdates returns null, null, null, U2 in one go, so the lag behind
		/// the server shrinks again.
		/// </summary>
		private void ProcessFightUpdateMessage(FightUpdateMessage update)
		{
			// Empty existing fill buffer
			while(fillBuffer.Count > 0)
			{
				networkBuffer.Enqueue(fillBuffer.Dequeue());
			}

			networkBuffer.Enqueue(update);

			// Refill buffer to create self-correcting lead
			for(int i = 0; i < fill_frames; i++)
			{
				fillBuffer.Enqueue(null);
			}

			// Only updates that carry tactic data are logged, as the current time followed by each
			// user id and its comma-separated tactics.
			if(update.data.Length > 0)
			{
				string logstring = fightController.fight.CurrentTime + " : ";
				for(int i = 0; i < update.data.Length; i++)
				{
					logstring += " [" + update.data[i].id + " : ";
					for(int j = 0; j < update.data[i].tactics.Length; j++)
					{
						logstring += update.data[i].tactics[j];
						if(j < update.data[i].tactics.Length - 1)
						{
							logstring += ",";
						}
					}
					logstring += "]";
				}
				gameLog += logstring + "\n";
			}
		}

		public override void AddEmote(string emoteId)
		{
			NetworkManager.SendFightEmoteMessage(emoteId);
		}
		
		public override void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType)
		{
			// Reports the round, the remaining time, and the health and special point ratios of
			// the first fighter of each team; observers never report.
			if(fightStateCommandEnabled && !fightController.IsObserver)
			{
				NetworkManager.SendFightSateMessage(
				fightController.fight.Round,
				fightController.fight.RemainingRoundTime(),
				fightController.fight.Teams[0].Fighters[0].HealthPoints / (float)fightController.fight.Teams[0].Fighters[0].InitialHealthPoints,
				fightController.fight.Teams[1].Fighters[0].HealthPoints / (float)fightController.fight.Teams[1].Fighters[0].InitialHealthPoints,
				fightController.fight.Teams[0].Fighters[0].SpecialPoints / (float)fightController.fight.Teams[0].Fighters[0].SpecialMaxPoints,
				fightController.fight.Teams[1].Fighters[0].SpecialPoints / (float)fightController.fight.Teams[1].Fighters[0].SpecialMaxPoints);
			}

			FightRoundResultType fightRoundResultType = FightRoundResultType.Draw;
			// Indices other than 0 and 1 keep the Draw default.
			switch (winnerIndex)
			{
				case 0:
				{
					fightRoundResultType = FightRoundResultType.Wins0;
				}
				break;
				case 1:
				{
					fightRoundResultType = FightRoundResultType.Wins1;
				}
				break;
			}

			Debug.Log(string.Format("<color=#FF6600>NetworkGameController.ProcessRoundFinished {0}</color>", fightRoundResultType));

			result.AddRoundResult(round - 1, fightRoundResultType, resultIconViewType, remainingTime);

			if(lastRound)
			{
				// Observers only play the end tune, while players also send the results after a
				// delay. tickCount and gameLog are taken now, so log text added during the wait is
				// not sent, whereas result is the same shared object.
				if(!fightController.IsObserver)
				{
					CoroutineManager.Instance.ExternalStartCoroutine(SendFightCompleteMessage(result, fightController.GetTickCount(), gameLog));
				}

				// Play some awesome end tune
				AudioManager.TriggerAudioEvent("fightComplete", string.Empty);
			}
		}

		private IEnumerator SendFightCompleteMessage(FightResult result, uint tickCount, string gameLog)
		{
			// Wait some extra seconds so victory sequence can be shown
			yield return new WaitForSeconds(3);

			NetworkManager.SendFightCompleteMessage(result, tickCount, gameLog);
		}
		
		public override void Update()
		{
			if(fightStateCommandEnabled)
			{
				// validationFrameIndex counts Update calls, so an interval of 30 sends a report on
				// every 30th call while validating, and an interval of 0 or less sends on every
				// call.
				if(validating && !fightController.IsObserver)
				{
					validationFrameIndex++;
					if(validationFrameIndex >= validationFrameCount)
					{
						validationFrameIndex = 0;

						NetworkManager.SendFightSateMessage(fightController.fight.Round,
					                                    fightController.fight.RemainingRoundTime(),
					                                    fightController.fight.Teams[0].Fighters[0].HealthPoints / (float)fightController.fight.Teams[0].Fighters[0].InitialHealthPoints,
					                                    fightController.fight.Teams[1].Fighters[0].HealthPoints / (float)fightController.fight.Teams[1].Fighters[0].InitialHealthPoints,
					                                    fightController.fight.Teams[0].Fighters[0].SpecialPoints / (float)fightController.fight.Teams[0].Fighters[0].SpecialMaxPoints,
					                                    fightController.fight.Teams[1].Fighters[0].SpecialPoints / (float)fightController.fight.Teams[1].Fighters[0].SpecialMaxPoints);
					}
				}
			}
		}
		
		public override void PostUpdate(bool predictive)
		{
			// Turns audio events back on after a post-update, ending the silence set during the
			// initial sync.
			AudioManager.EnableEvents();
		}
		
		public override void FinalizeAll()
		{
			// Re-enables audio here too, in case the fight ended while events were still off.
			NetworkManager.CloseFightClient();
			AudioManager.EnableEvents();

			NetworkManager.OnFightClientMessage -= NetworkManagerOnFightClientMessage;
			NetworkManager.OnFightClientDisconnect -= NetworkManager_OnFightClientDisconnect;
		}
	}
}
