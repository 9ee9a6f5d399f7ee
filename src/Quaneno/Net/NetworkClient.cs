/*
 * Wraps one socket client that connects, reconnects and exchanges JSON text messages with a
 * server, and turns them into typed events. Connect moves the state and builds a client whose
 * connected, error and closed callbacks are wired back into this class, with optional TLS. Each
 * received text is decoded with MiniJSON only to read its "cmd" code, then fully decoded with
 * JsonUtility into the type mapped to that command and raised through OnMessage. A ping cycle
 * starts on connect: each Pong reports the round trip and schedules the next ping, while warn and
 * close timers raise OnPingWarnTimeout or force a close when no Pong arrives in time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Evtavan;
using Pellabex.Reflection;
using UnityEngine;
using MiniJSON;

namespace Pellabex.Quaneno.Net {
	
	public class NetworkClient : MonoBehaviour {

		private const bool JITTERING_EMULATION = false;
		private const int JITTERING_PERCENT = 50;

		/// <summary>
		/// Raw error strings from the client are matched exactly; every listed string maps to
		/// ConnectionRefused and any other string becomes NetworkError.None, which never triggers a
		/// reconnect in ClientOnError.
		/// </summary>
		private static readonly Dictionary<String, NetworkError> ERROR_CODE_MAP = new Dictionary<String, NetworkError>() {
			{ "Connection refused", NetworkError.ConnectionRefused }, // Android
			{ "Client.Connect :: Connection refused", NetworkError.ConnectionRefused }, // iOS
			{ "No such host is known", NetworkError.ConnectionRefused }, // iOS
			{ "Connection timed out", NetworkError.ConnectionRefused } // iOS
		};

		/// <summary>
		/// Commands listed here get their payload decoded into the given type; any other defined
		/// command is raised with null data.
		/// </summary>
		private static readonly Dictionary<ServerCommand, Type> COMMAND_DATA_TYPE_MAP = new Dictionary<ServerCommand, Type>() {
			{ ServerCommand.Error, typeof(ErrorMessage) },
			{ ServerCommand.Ack, typeof(AckMessage) },
			{ ServerCommand.Experiments, typeof(ExperimentMessage) },
			{ ServerCommand.CheckUserPlatformCredentials, typeof(CheckUserPlatformCredentialMessage) },
			{ ServerCommand.GetMessages, typeof(GetMessagesMessage) },
			{ ServerCommand.GetFeed, typeof(GetFeedMessage) },
			{ ServerCommand.GameInit, typeof(GameInitMessage) },
			{ ServerCommand.MatchFound, typeof(MatchFoundMessage) },
			{ ServerCommand.UpgradeTactic, typeof(UpgradeTacticMessage) },
			{ ServerCommand.UpgradeEquipment, typeof(UpgradeEquipmentMessage) },
			{ ServerCommand.GetTournament, typeof(GetTournamentMessage) },
			{ ServerCommand.GetTournamentFightHost, typeof(GetTournamentFightHostMessage) },
			{ ServerCommand.UnlockReward, typeof(UnlockRewardMessage) },
			{ ServerCommand.OpenReward, typeof(OpenRewardMessage) },
			{ ServerCommand.GetShop, typeof(GetShopMessage) },
			{ ServerCommand.BuyTactic, typeof(BuyTacticMessage) },
			{ ServerCommand.BuyReward, typeof(BuyRewardMessage) },
			{ ServerCommand.BuySoftCurrency, typeof(BuySoftCurrencyMessage) },
			{ ServerCommand.BuySoftCurrencyAmount, typeof(BuySoftCurrencyAmountMessage) },
			{ ServerCommand.BuyHardCurrency, typeof(BuyHardCurrencyMessage) },
			{ ServerCommand.GetTopWorldLeaderboard, typeof(GetTopWorldLeaderboardMessage) },
			{ ServerCommand.GetTopRegionLeaderboard, typeof(GetTopRegionLeaderboardMessage) },
			{ ServerCommand.GetLeagueLeaderboard, typeof(GetLeagueLeaderboardMessage) },
			{ ServerCommand.GetTopGuildLeaderboard, typeof(GetTopGuildLeaderboardMessage) },
			{ ServerCommand.GetHallOfFame, typeof(GetHallOfFameMessage) },
			{ ServerCommand.GetFight, typeof(GetFightMessage) },
			{ ServerCommand.Events, typeof(EventMessage) },
			{ ServerCommand.CompleteTutorialStep, typeof(CompleteTutorialStepMessage) },
			{ ServerCommand.GetUserGuild, typeof(GetUserGuildMessage) },
			{ ServerCommand.GetGuilds, typeof(GetGuildsMessage) },
			{ ServerCommand.GetGuild, typeof(GetGuildMessage) },
			{ ServerCommand.CreateGuild, typeof(CreateGuildMessage) },
			{ ServerCommand.JoinGuild, typeof(JoinGuildMessage) },
			{ ServerCommand.TransferGuild, typeof(TransferGuildMessage) },
			{ ServerCommand.KickFromGuild, typeof(KickFromGuildMessage) },
			{ ServerCommand.GuildChat, typeof(GuildChatMessage) },
			{ ServerCommand.DonateGuildTactic, typeof(DonateGuildTacticMessage) },
			{ ServerCommand.AcceptGuildTacticDonations, typeof(AcceptGuildTacticDonationMessage) },
			{ ServerCommand.EnterMapNode, typeof(EnterMapNodeMessage) },
			{ ServerCommand.GetMapNodeLoot, typeof(GetMapNodeLootMessage) },
			{ ServerCommand.CompleteMapNode, typeof(CompleteMapNodeMessage) },
			{ ServerCommand.FightInitSync, typeof(FightInitSyncMessage) },
			{ ServerCommand.FightReady, typeof(FightReadyMessage) },
			{ ServerCommand.FightUpdate, typeof(FightUpdateMessage) },
			{ ServerCommand.FightChat, typeof(FightChatMessage) },
			{ ServerCommand.FightEmote, typeof(FightEmoteMessage) },
			{ ServerCommand.FightComplete, typeof(FightCompleteMessage) },
			{ ServerCommand.FightUserIn, typeof(FightUserInOutMessage) },
			{ ServerCommand.FightUserOut, typeof(FightUserInOutMessage) },
			{ ServerCommand.FightMatchTimeout, typeof(FightMatchTimeoutMessage) },
			{ ServerCommand.DLS, typeof(DLSMessage) },
			{ ServerCommand.RefreshStaticModel, typeof(RefreshStaticModelMessage) },
			{ ServerCommand.Maintenance, typeof(MaintenanceMessage) },
			{ ServerCommand.WebView, typeof(WebViewMessage) },
			{ ServerCommand.ClearUser, typeof(ClearUserMessage) },
		};

		/// <summary>
		/// Static, so the reflected JsonUtility.FromJson lookup and its per-type generic versions
		/// are shared by all instances; Init fills the base method, and it must run before the
		/// first message is decoded.
		/// </summary>
		private static System.Reflection.MethodInfo jsonUtilityFromJsonMethodInfo;
		private static Dictionary<Type, System.Reflection.MethodInfo> jsonUtilityFromJsonGenericMethodInfoMap = new Dictionary<Type, System.Reflection.MethodInfo>();

		private bool reconnectOnDisconnection;

		private Client client;
		private Evtavan.Protocols.TextConnection connection;

		private String host;
		private int port;

		private bool appPaused;
		private long lastPingTick;
		private Coroutine checkPingWarnTimeoutCoroutine;
		private Coroutine checkPingCloseTimeoutCoroutine;

		private NetworkClientState state;

		/// <summary>
		/// A received text equal to this exact string skips JSON parsing and is delivered as the
		/// prebuilt emptyFightUpdateMessage instead.
		/// </summary>
		private String fightUpdateEmptyMessage = "{\"data\":[]," + "\"cmd\":" + 133 + "}";
		private FightUpdateMessage emptyFightUpdateMessage = new FightUpdateMessage();
		private Queue<NetworkMessage> holdMessages = new Queue<NetworkMessage>();
		private System.Random randomJitter = new System.Random();

		public NetworkClient() {
		}

		public delegate void OnErrorEventHandler(NetworkClient source, NetworkError error, String errorCode);
		public event OnErrorEventHandler OnError;

		public delegate void OnConnectEventHandler(NetworkClient source, bool isReconnection);
		public event OnConnectEventHandler OnConnect;

		public delegate void OnDisconnectEventHandler(NetworkClient source);
		public event OnDisconnectEventHandler OnDisconnect;

		public delegate void OnMessageEventHandler(NetworkClient source, ServerCommand command, System.Object data = null);
		public event OnMessageEventHandler OnMessage;

		public delegate void OnPingEventHandler(NetworkClient source, int ping);
		public event OnPingEventHandler OnPing;

		public delegate void OnPingWarnTimeoutEventHandler(NetworkClient source);
		public event OnPingWarnTimeoutEventHandler OnPingWarnTimeout;

		/// <summary>
		/// Sets the reconnect policy, gives the shared empty fight update an empty array so
		/// handlers never see null data, and names the GameObject.
		/// </summary>
		public void Init(String name, bool reconnectOnDisconnection = false) {
			this.reconnectOnDisconnection = reconnectOnDisconnection;
			this.emptyFightUpdateMessage.data = new FightUserTacticData[0];
			this.gameObject.name = name;

			if (jsonUtilityFromJsonMethodInfo == null) {
				jsonUtilityFromJsonMethodInfo = Reflection.Reflection.GetMemberInfo(typeof(JsonUtility), "FromJson") as System.Reflection.MethodInfo;
			}
		}

		public void SwitchReconnectOnDisconnection(bool reconnectOnDisconnection) {
			this.reconnectOnDisconnection = reconnectOnDisconnection;
		}

		/// <summary>
		/// Switching to the current state is logged and ignored, so callers can rely on state never
		/// being reassigned to itself.
		/// </summary>
		private void SwitchState(NetworkClientState state) {
			if (state == this.state) {
				Debug.LogWarning("NetworkClient.SwitchState wrong state " + state);
				return;
			}
			this.state = state;
		}

		/// <summary>
		/// State moves Initial to Connecting and Disconnected to Reconnecting; the latter makes
		/// ClientOnConnected report isReconnection true. A call while already connecting keeps the
		/// state, and any other state only logs, yet host and port are still stored and a
		/// connection attempt still starts in every case.
		/// </summary>
		public void Connect(String host, int port, bool delayed = false) {
			switch (state) {
				case NetworkClientState.Initial:
					SwitchState(NetworkClientState.Connecting);
					break;
				case NetworkClientState.Disconnected:
					SwitchState(NetworkClientState.Reconnecting);
					break;
				case NetworkClientState.Connecting:
				case NetworkClientState.Reconnecting:
					break;
				case NetworkClientState.Closing:
					Debug.LogWarning("NetworkClient.Connect wrong state " + state);
					SwitchState(NetworkClientState.Connecting);
					break;
				default:
					Debug.LogWarning("NetworkClient.Connect wrong state " + state);
					break;
			}

			this.host = host;
			this.port = port;

			if (delayed) {
				// Delay in seconds is a fixed part plus a random share: with ReconnectionDelay 2
				// and ReconnectionRandomDelay 3, a random value of 0.5 gives 3.5 seconds.
				float delay = NetworkManager.ReconnectionDelay + (UnityEngine.Random.value * NetworkManager.ReconnectionRandomDelay);
				StartCoroutine(InternalDelayedConnect(delay));
			} else {
				InternalConnect();
			}
		}

		private IEnumerator InternalDelayedConnect(float delay = 0) {
			if (delay > 0) {
				// Real-time wait, so the delay is not stretched or frozen by Time.timeScale.
				yield return new WaitForSecondsRealtime(delay);
			}
			InternalConnect();
		}

		/// <summary>
		/// A new Client is created on every attempt; TLS is added only when the "aite_tls" config
		/// flag is true, using the stored host as the name to validate against.
		/// </summary>
		private void InternalConnect() {
			ClientConfig config = new ClientConfig();
			if (ConfigManager.GetConfig<bool>("aite_tls")) {
				SecureClientConfig secureConfig = new SecureClientConfig();
				secureConfig.remoteCertificateValidationCallback = RemoteCertificateValidation;
				secureConfig.targetHost = host;
				config.secureConfig = secureConfig;
			}
			config.realTime = true;
			this.client = new Client(config);
			this.client.OnError += ClientOnError;
			this.client.OnConnected += ClientOnConnected;
			this.client.Connect(host, port);
		}

		/// <summary>
		/// The server certificate is accepted only when the platform reports no policy errors at
		/// all.
		/// </summary>
		private bool RemoteCertificateValidation(System.Object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		/// <summary>
		/// The whole body sits inside the subscriber check, so with no OnError handler no reconnect
		/// is scheduled either; with one, a refused connection retries through the delayed Connect
		/// path only when reconnection is enabled.
		/// </summary>
		private void ClientOnError(String errorCode) {
			if (OnError != null) {
				NetworkError error = NetworkError.None;
				if (ERROR_CODE_MAP.ContainsKey(errorCode)) {
					error = ERROR_CODE_MAP[errorCode];
				}
				OnError(this, error, errorCode);
				if (error == NetworkError.ConnectionRefused) {
					if (!reconnectOnDisconnection) {
						return;
					}			
					Connect(host, port, true);
				}
			}
		}

		/// <summary>
		/// Wraps the raw connection in a UTF-8 text connection using "\0" as its separator and
		/// subscribes to close and text events before raising OnConnect, so handlers can send
		/// immediately. SendPing at the end starts the ping cycle for this connection.
		/// </summary>
		private void ClientOnConnected(Evtavan.Connection internalConnection) {
			internalConnection.SetKeepAliveStatus(ConfigManager.GetConfig<bool>("aite_keep_alive_status"));
			connection = new Evtavan.Protocols.TextConnection(internalConnection, Encoding.UTF8, "\0");
			internalConnection.OnConnectionClosed += ConnectionOnConnectionClosed;
			connection.OnTextReceived += ConnectionOnTextReceived;

			bool isReconnection = false;

			switch (state) {
				case NetworkClientState.Connecting:
					SwitchState(NetworkClientState.Connected);
					break;
				case NetworkClientState.Reconnecting:
					isReconnection = true;
					SwitchState(NetworkClientState.Connected);
					break;
				default:
					Debug.LogWarning("NetworkClient.SocketOnConnected wrong state " + state);
					break;
			}

			if (OnConnect != null) {
				OnConnect(this, isReconnection);
			}
			SendPing();
		}

		private void ProcessMessage(ServerCommand command, System.Object data) {
			if (OnMessage != null) {
				OnMessage(this, command, data);
			}
		}

		private void StopTimeoutCoroutines() {
			if (checkPingWarnTimeoutCoroutine != null) {
				StopCoroutine(checkPingWarnTimeoutCoroutine);
				checkPingWarnTimeoutCoroutine = null;
			}
			if (checkPingCloseTimeoutCoroutine != null) {
				StopCoroutine(checkPingCloseTimeoutCoroutine);
				checkPingCloseTimeoutCoroutine = null;
			}
		}

		/// <summary>
		/// Runs for each received text. MiniJSON yields whole numbers as Int64, hence the cast
		/// through long before int; unknown command codes are logged and dropped.
		/// </summary>
		private void ConnectionOnTextReceived(Evtavan.Protocols.TextConnection textConnection, String message) {
			if (message == fightUpdateEmptyMessage) {
				ProcessMessage(ServerCommand.FightUpdate, emptyFightUpdateMessage);
				return;
			}

			Dictionary<String, System.Object> standardMessage = Json.Deserialize(message) as Dictionary<String, System.Object>;
			int commandCode = (int)(System.Int64)standardMessage["cmd"];

			if (!Enum.IsDefined(typeof(ServerCommand), commandCode)) {
				Debug.LogWarning("NetworkClient.OnSocketMessageReceived command code " + commandCode + " was not recognised");
				return;
			}

			ServerCommand command = (ServerCommand)commandCode;

			// ping is in DateTime ticks of 100 ns, so dividing by 10000 gives milliseconds:
			// 1,500,000 ticks becomes 150 ms. Stopping the timers first keeps the warn and close
			// timeouts from firing for a ping that was answered.
			if (command == ServerCommand.Pong) {
				StopTimeoutCoroutines();
				long ping = (DateTime.Now.Ticks - this.lastPingTick);
				if (OnPing != null) {
					OnPing(this, (int)(ping / 10000));
				}
				SendPing();
				return;
			}

			if (COMMAND_DATA_TYPE_MAP.ContainsKey(command)) {
				// The full message text, not a nested field, is handed to JsonUtility, so the
				// message type's fields are read from the top-level JSON keys.
				String dataStr = message;
				Type dataType = COMMAND_DATA_TYPE_MAP[command];
				if (!jsonUtilityFromJsonGenericMethodInfoMap.ContainsKey(dataType)) {
					// MakeGenericMethod is done once per payload type and cached, so later
					// messages of that type only pay for Invoke.
					jsonUtilityFromJsonGenericMethodInfoMap[dataType] = jsonUtilityFromJsonMethodInfo.MakeGenericMethod(new Type[] { dataType });
				}
				System.Object data = jsonUtilityFromJsonGenericMethodInfoMap[dataType].Invoke(null, new System.Object[] { dataStr });
				ProcessMessage(command, data);
			} else {
				ProcessMessage(command, null);
			}
		}

		/// <summary>
		/// Runs for both requested and unexpected closes. Connected becomes Disconnected so the
		/// next Connect counts as a reconnection; Closing becomes Initial. Reconnection is still
		/// attempted after OnDisconnect whenever the policy flag is on.
		/// </summary>
		private void ConnectionOnConnectionClosed(Evtavan.Connection connection) {
			StopTimeoutCoroutines();

			switch (state) {
				case NetworkClientState.Connected:
					SwitchState(NetworkClientState.Disconnected);
					break;
				case NetworkClientState.Closing:
					SwitchState(NetworkClientState.Initial);
					break;
				default:
					Debug.LogWarning("NetworkClient.ConnectionOnConnectionClosed wrong state " + state);
					break;
			}

			this.connection = null;
			if (OnDisconnect != null) {
				OnDisconnect(this);
			}

			if (!reconnectOnDisconnection) {
				return;
			}

			Connect(host, port, true);
		}

		/// <summary>
		/// With isCloseTest true the state is left as is, so the closed handler sees Connected and
		/// moves to Disconnected, as for a lost connection; otherwise Closing leads to Initial.
		/// Nothing happens before the first Connect, since client is still null.
		/// </summary>
		public void Close(bool isCloseTest = false) {
			StopTimeoutCoroutines();
			if (client != null) {
				if (!isCloseTest) {
					SwitchState(NetworkClientState.Closing);
				}
				if (connection != null && connection.connection != null) {
					connection.connection.Close();
				}
			}
		}

		/// <summary>
		/// Adds "cmd" to the caller's dictionary itself, so a reused dictionary keeps that key.
		/// Messages are dropped without notice while there is no connection.
		/// </summary>
		public void Send(ClientCommand command, Dictionary<String, System.Object> data) {
			if (data == null) {
				data = new Dictionary<String, System.Object>();
			}
			data["cmd"] = (int)command;
			String message = Json.Serialize(data);
			if (connection != null) {
				connection.SendText(message, true);
			}
		}

		/// <summary>
		/// Both timers start now, when the ping is only scheduled, so they also count the
		/// PingInterval wait: with PingInterval 5000 and PingWarnTimeout 8000, the warning fires 3
		/// seconds after the ping is sent if no Pong arrives.
		/// </summary>
		private void SendPing() {
			StartCoroutine(SendPingDelayed());

			// This ping checks if connection is alive. If checkPingTimeoutCoroutine is assigned
			// a new value before a Pong - then there's no internet connection, and in this case 
			// the app must switch to internet disconnection screen
			if (NetworkManager.PingWarnTimeout > 0) {
				if (checkPingWarnTimeoutCoroutine != null) {
					StopCoroutine(checkPingWarnTimeoutCoroutine);
					checkPingWarnTimeoutCoroutine = null;
				}
				checkPingWarnTimeoutCoroutine = StartCoroutine(CheckPingWarnTimeout());
			}
			
			// This ping checks if connection is alive. If checkPingTimeoutCoroutine is assigned
			// a new value before a Pong - then connection should be closed
			if (NetworkManager.PingCloseTimeout > 0) {
				if (checkPingCloseTimeoutCoroutine != null) {
					StopCoroutine(checkPingCloseTimeoutCoroutine);
					checkPingCloseTimeoutCoroutine = null;
				}
				checkPingCloseTimeoutCoroutine = StartCoroutine(CheckPingCloseTimeout());
			}
		}

		/// <summary>
		/// If the app is paused or the connection is gone when the wait ends, no ping is sent and
		/// the cycle stops until the next connect or Pong calls SendPing again.
		/// </summary>
		private IEnumerator SendPingDelayed() {
			float pingInterval = NetworkManager.PingInterval / 1000f;
			yield return new WaitForSecondsRealtime(pingInterval);
			if (appPaused) {
				yield break;
			}
			if (connection == null || !connection.connection.Connected) {
				yield break;
			}

			// Recorded right before sending, so the Pong handler's difference measures only the
			// round trip.
			lastPingTick = DateTime.Now.Ticks;
			Send(ClientCommand.Ping, null);
		}

		private IEnumerator CheckPingWarnTimeout() {			
			float pingTimeout = NetworkManager.PingWarnTimeout / 1000f;
			yield return new WaitForSecondsRealtime(pingTimeout);
			if (OnPingWarnTimeout != null) { OnPingWarnTimeout(this); }
		}

		/// <summary>
		/// Close(true) leaves the state untouched, so the closed handler treats this as a dropped
		/// connection and reconnects if enabled.
		/// </summary>
		private IEnumerator CheckPingCloseTimeout() {			
			float pingTimeout = NetworkManager.PingCloseTimeout / 1000f;
			yield return new WaitForSecondsRealtime(pingTimeout);
			Close(true);
		}

		/// <summary>
		/// On pause only the timers are stopped, so time spent in background cannot raise a warning
		/// or force a close; resuming does nothing here.
		/// </summary>
		void OnApplicationPause(bool paused) {
			if (!paused) {
				return;
			}
			StopTimeoutCoroutines();
		}

	}

}
