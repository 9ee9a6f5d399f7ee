/*
 * Drives the client's sign-in. The constructor subscribes it to bootstrap and network events, and
 * it then picks first-time user creation or a login request according to the bootstrap InitType.
 * On the server's GameInit reply it stores the user ids and loads user, guild, server-time,
 * analytics and notification state into global managers. A server error on either init command
 * shows a popup whose retry resends the same request. The stored initType is shared by every step
 * and can be switched by the credential-conflict popup. OnLoginComplete is raised after the reply
 * is processed, or after a tutorial or map reward has been opened.
 */
using System;
using UnityEngine;
using Zenject;
using Pellabex.Analytics;
using Pellabex.Utils;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Notifications;
using Pellabex.DLS;
using Pellabex.UI;

namespace Pellabex.Quaneno
{
	public class LoginController
	{
		[Inject]
		private PopupFactory popupFactory;

		[Inject]
		private OpenRewardNetworkCommand openRewardNetworkCommand;
		
		private const string localNotificationLongLeaveComebackId = "local:notification:comeback";

		/// <summary>
		/// Last InitType from bootstrap or from the conflict popup; UserCreationLogin, Login and
		/// ProcessGameInitCommand all read it, so it must be set before any of them runs.
		/// </summary>
		private InitType initType;

		public delegate void OnLoginCompleteEventHandler();
		public event OnLoginCompleteEventHandler OnLoginComplete;

		/// <summary>
		/// True once a user with a nonzero id has been loaded into Global.User.
		/// </summary>
		public bool HasUser
		{
			get { return Global.User.Id != 0; }
		}

		/// <summary>
		/// Subscribing to these static manager events here is what lets login start when bootstrap
		/// completes.
		/// </summary>
		public LoginController()
		{
			BootstrapManager.OnComplete += BootstrapManagerOnComplete;
			NetworkManager.OnGameClientConnect += NetworkManagerOnGameClientConnect;
			NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
			NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
		}

		private void BootstrapManagerOnComplete(InitType initType) 
		{
			this.initType = initType;
			// Default and AddPlatformCredentials log in with the stored user if there is one and
			// otherwise create a user. InitWithPlatformCredentials always logs in. A credential
			// conflict waits for the player's choice in a popup.
			switch (initType)
			{
				case InitType.Default:
				case InitType.AddPlatformCredentials:
				{
					if (PlayerPrefManager.HasUser)
					{
						Login();
					}
					else
					{
						LoadingPanelView.Instance.DisableLoadingTextView();
						UserCreationLogin();
					}
					break;
				}
				case InitType.InitWithPlatformCredentials:
				{
					Login();
					break;
				}
				case InitType.ResolvePlatformCredentialConflict:
				{
					const string key = "login_conflict_content_android";
					string conflictContent = LocalisationManager.GetLocale(key);
					popupFactory.CreatePopup(new ErrorPopupView.Data(
						LocalisationManager.GetLocale("login_conflict_title"),
						conflictContent,
						LocalisationManager.GetLocale("option_resolve_with_client_user"), OnResolveWithClientUser,
						LocalisationManager.GetLocale("option_resolve_with_platform_user"), OnResolveWithPlatformUser));
					break;
				}
			}
		}
		
		/// <summary>
		/// Keeps the locally stored user; the next Login sends the platform id and name along with
		/// it.
		/// </summary>
		private void OnResolveWithClientUser()
		{
			initType = InitType.AddPlatformCredentials;
			Login();
		}

		/// <summary>
		/// The next Login sends a platform init keyed by the social id and device uid instead of
		/// the stored user id.
		/// </summary>
		private void OnResolveWithPlatformUser()
		{
			initType = InitType.InitWithPlatformCredentials;
			Login();
		}

		private void NetworkManagerOnGameClientConnect(bool isReconnect)
		{
			// Only a reconnect resends the login; a first connect does nothing here.
			if (isReconnect)
			{
				Login();
			}
		}

		private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
		{
			switch (command)
			{
				case ClientCommand.GameFirstInit:
					ProcessGameFirstInitError();
					break;
				case ClientCommand.GameInit:
					ProcessGameInitError();
					break;
			}
		}
			
		private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
		{
			if (command == ServerCommand.GameInit)
			{
				ProcessGameInitCommand(data as GameInitMessage);
			}
		}
	
		/// <summary>
		/// Create a local new user
		/// </summary>
		private void UserCreationLogin()
		{
			int clientVersion = ConfigManager.ClientVersion;
			int staticModelsVersion = StaticModelManager.Version;
			// Only whole hours are kept, because Hours drops the minutes: a +5:30 zone is sent as
			// 5.
			int timeZone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
			string locale = LocalisationManager.CurrentLanguageCode;
			string uid = SystemInfo.deviceUniqueIdentifier;
			string platformId = PlatformUtils.GetCurrentRuntimePlatformCode();
			// Only these two types send a first-init message; Default sends empty strings for the
			// social id and name, while AddPlatformCredentials sends the real ones.
			switch (initType)
			{
				case InitType.Default:
					NetworkManager.SendGameFirstInitMessage(platformId, uid, clientVersion, staticModelsVersion, locale, timeZone, string.Empty, string.Empty);
					break;
				case InitType.AddPlatformCredentials:
					NetworkManager.SendGameFirstInitMessage(platformId, uid, clientVersion, staticModelsVersion, locale, timeZone, PlatformUtils.GetSocialUserId(), PlatformUtils.GetSocialUserName());
					break;
			}

			if(LoadingPanelView.Instance != null)
				LoadingPanelView.Instance.EnableLoadingTextView();
		}
			
		/// <summary>
		/// Login with the device user identifier
		/// </summary>
		private void Login()
		{
			int clientVersion = ConfigManager.ClientVersion;
			int staticModelsVersion = StaticModelManager.Version;
			int timeZone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
			string locale = LocalisationManager.CurrentLanguageCode;
			switch (initType)
			{
				case InitType.Default:
					NetworkManager.SendGameInitMessage(PlayerPrefManager.UserId,
						PlayerPrefManager.UserUid,
						clientVersion,
						staticModelsVersion,
						locale,
						timeZone,
						string.Empty,
						string.Empty,
						-1);
					break;
				case InitType.AddPlatformCredentials:
					CheckUserPlatformCredentialMessage checkUserPlatformCredentialMessage = BootstrapManager.CurrentCheckUserPlatformCredentialMessage;
					// The last argument carries the server's user id for the platform credentials
					// only when both sides have a user and that id differs from the local one;
					// otherwise it is -1. Example: local id 42 and platform id 57 send 57, while
					// matching ids or no platform user send -1.
					if (PlayerPrefManager.HasUser && checkUserPlatformCredentialMessage.hasUser && PlayerPrefManager.UserId != checkUserPlatformCredentialMessage.id)
					{
						NetworkManager.SendGameInitMessage(PlayerPrefManager.UserId,
							PlayerPrefManager.UserUid,
							clientVersion,
							staticModelsVersion,
							locale,
							timeZone,
							PlatformUtils.GetSocialUserId(),
							PlatformUtils.GetSocialUserName(),
							checkUserPlatformCredentialMessage.id);
					}
					else
					{
						NetworkManager.SendGameInitMessage(PlayerPrefManager.UserId,
							PlayerPrefManager.UserUid,
							clientVersion,
							staticModelsVersion,
							locale,
							timeZone,
							PlatformUtils.GetSocialUserId(),
							PlatformUtils.GetSocialUserName(),
							-1);
					}
					break;
				// Identifies the player by social id and device uid rather than by the stored user
				// id.
				case InitType.InitWithPlatformCredentials:
					var uid = SystemInfo.deviceUniqueIdentifier;
					NetworkManager.SendGamePlatformInitMessage(PlatformUtils.GetSocialUserId(), 
						PlatformUtils.GetSocialUserName(),
						uid,
						clientVersion,
						staticModelsVersion,
						locale,
						timeZone);
					break;
			}

			if(LoadingPanelView.Instance != null)
				LoadingPanelView.Instance.EnableLoadingTextView();
		}

		/// <summary>
		/// Retry in this popup resends the first-init request; ProcessGameInitError mirrors it for
		/// the normal init and resends Login.
		/// </summary>
		private void ProcessGameFirstInitError()
		{
			LoadingPanelView.Instance.DisableLoadingTextView();
			popupFactory.CreatePopup(new ErrorPopupView.Data(
				LocalisationManager.GetLocale("login_error_title"),
				LocalisationManager.GetLocale("login_error_content"),
				LocalisationManager.GetLocale("option_retry"), OnGameFirstInitErrorPopupAccept));
		}

		private void ProcessGameInitError()
		{
			LoadingPanelView.Instance.DisableLoadingTextView();
			popupFactory.CreatePopup(new ErrorPopupView.Data(
				LocalisationManager.GetLocale("login_error_title"),
				LocalisationManager.GetLocale("login_error_content"),
				LocalisationManager.GetLocale("option_retry"), OnGameInitErrorPopupAccept));
		}

		private void OnGameFirstInitErrorPopupAccept()
		{
			UserCreationLogin();
		}

		private void OnGameInitErrorPopupAccept()
		{
			Login();
		}

		private void ProcessGameInitCommand(GameInitMessage message)
		{
			// Ids returned by the server replace the stored ones, so a user created or switched by
			// this reply is the one the next Login uses.
			PlayerPrefManager.UserId = message.user.id;
			PlayerPrefManager.UserUid = message.user.uid;

			switch (initType)
			{
				case InitType.AddPlatformCredentials:
				case InitType.InitWithPlatformCredentials:
					PlayerPrefManager.PlatformUserId = PlatformUtils.GetSocialUserId();
					PlayerPrefManager.PlatformUserName = PlatformUtils.GetSocialUserName();
					break;
			}

			Global.User.Init(message.user, message.rewards);
			if(message.guild != null && message.guild.id != 0)
				Global.User.UpdateGuildData(message.guild);
			DLSManager.SetFlag("Victories", Global.User.Fighter.Victories);
			Global.AILevel = Global.User.Fighter.Level;
			
			// The map position from the server is skipped while Global.tryingNode is set.
			if (!Global.tryingNode)
			{
				Global.mapNodeIndex = message.user.mapNodeIndex;
				Global.mapNodeDate = message.user.mapNodeDate;
				Global.mapLastNodeIndex = -1; 
				Global.mapLastNodeSuccessful = false;
			}

			// load server time
			var serverUTCDate = DateTime.Parse(message.serverUTCDate).ToUniversalTime();
			// The offset is what GetUTCNowWithServerOffset returns minus the parsed server time:
			// if that call returns 12:00:05 and the server sent 12:00:00, the stored offset is 5
			// seconds.
			var serverOffset = DateUtils.GetUTCNowWithServerOffset() - serverUTCDate;
			DateUtils.SetServerDateOffset(serverOffset); 

			// Groups
			if (!string.IsNullOrEmpty(message.groups))
			{
				Global.Groups = message.groups;
				AnalyticManager.SetCustomDimension(AnalyticManager.CustomDimensions.GROUP, "GROUP", Global.Groups);
			}

			// Overrides
			if (message.overrides != null && message.overrides.Length > 0)
			{
				StaticModelManager.ProcessOverrides(message.overrides);
			}
				
			// Analytics
			AnalyticManager.SetUserId(AnalyticManager.UniqueIds.USER_ID, Global.User.Id.ToString());
			AnalyticManager.SetCustomDimension(AnalyticManager.CustomDimensions.CREATION_DATE, "CREATION_DATE", Global.User.CreationDate);
			AnalyticManager.SetCustomDimension(AnalyticManager.CustomDimensions.WORLD_REGION, "WORLD_REGION", Global.User.WorldRegion);
			// Empty when there is no social id; otherwise the label depends on the runtime
			// platform, with iPhone giving GameCenter and any other platform giving GooglePlay.
			AnalyticManager.SetCustomDimension(AnalyticManager.CustomDimensions.SOCIAL_PLATFORM, "SOCIAL_PLATFORM", string.IsNullOrEmpty(PlatformUtils.GetSocialUserId()) ? string.Empty : (Application.platform == RuntimePlatform.IPhonePlayer) ? "GameCenter" : "GooglePlay");
			
			// Report Crashes
			CrashReportManager.ReportCrashes();

			// Push Notifications
			NotificationManager.RegisterDLSAliases();
			if (Global.TutorialComplete)
			{
				NotificationManager.InitPushNotifications();
			}
				
			// Only the first tutorial or map reward is opened. Later rewards of those kinds, and
			// all others, go to ProcessRewardNotifications, and login completion then waits for
			// the open callbacks.
			bool mustOpenReward = false;
			if (message.rewards != null)
			{
				foreach (var reward in message.rewards)
				{
					if ((reward.IsTutorialReward || reward.IsMapReward) && !mustOpenReward)
					{
						mustOpenReward = true;
						// ProcessLoginComplete runs before the open request is sent; the direct
						// completion path at the end does not call it.
						Installers.GlobalCompositionHelper.ProcessLoginComplete();
						CapsuleData capsuleData = new CapsuleData(reward, StaticModelManager.GetStaticModelObject<SMReward>(reward.rewardId));
						openRewardNetworkCommand.Execute(OnOpenTutorialRewardSuccess, OnOpenTutorialRewardFail, capsuleData);
					}
					else
					{
						Global.User.ProcessRewardNotifications(reward);
					}
				}
			}

			if(!mustOpenReward)
				DispatchLoginComplete();
		}
		
		private void OnOpenTutorialRewardSuccess(object data)
		{
			DispatchLoginComplete();			
		}
		
		/// <summary>
		/// A failure completes login just as success does, so listeners are notified either way.
		/// </summary>
		private void OnOpenTutorialRewardFail(ServerError error)
		{
			DispatchLoginComplete();			
		}
		
		private void DispatchLoginComplete()
		{
			OnLoginComplete?.Invoke();
		}
	}
}
