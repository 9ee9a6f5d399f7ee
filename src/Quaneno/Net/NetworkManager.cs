/*
 * Wraps two NetworkClient instances, one for the Game server at the configured host and port and
 * one for the Fight server at a caller-given address, behind static send methods and static
 * events. Init must run first: it reads the config values, builds both clients from one prefab and
 * hooks this class's callbacks onto their connect, disconnect, error and message events. Each Send
 * method builds a key/value dictionary and passes it to SendToGameClient or SendToFightClient.
 * Those two add the static model version and record the message as the last one sent, so
 * SendLastClientMessage can send it again. Incoming callbacks log, raise the matching public
 * event, route server error messages to a separate event, and feed ping samples into a queue per
 * client whose trimmed mean drives the ping events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pellabex.Quaneno.Net
{
  /// <summary>
  /// Static, so the whole app shares one pair of clients, one pair of ping windows and one
  /// last-message record.
  /// </summary>
  public static class NetworkManager
  {
    // Event handlers

    public delegate void OnConnectEventHandler(bool isReconnection);
    public delegate void OnDisconnectEventHandler();
    public delegate void OnErrorEventHandler(NetworkError error, string errorCode);
    /// <summary>
    /// data is passed through unchanged for every command except Error, which never reaches this
    /// delegate.
    /// </summary>
    public delegate void OnMessageEventHandler(ServerCommand command, object data = null);
    /// <summary>
    /// For Error commands the payload is cast to ErrorMessage and split into the error kind and the
    /// client command it answers.
    /// </summary>
    public delegate void OnErrorMessageEventHandler(ServerError error, ClientCommand command);
    /// <summary>
    /// OnClientSendMessage uses this signature and receives the caller's dictionary before the
    /// version key is added, or null when the caller passed none.
    /// </summary>
    public delegate void OnSendMessageEventHandler(ClientCommand command, Dictionary<string, object> data = null);
    /// <summary>
    /// The int given to ping listeners is the trimmed mean from UpdateClientPingHistory, not the
    /// raw sample.
    /// </summary>
    public delegate void OnPingEventHandler(int ping);
    /// <summary>
    /// Over-threshold listeners get no value: they fire both when the mean is above the client's
    /// threshold and when NetworkClient reports a ping warn timeout.
    /// </summary>
    public delegate void OnPingOverThresholdEventHandler();
    /// <summary>
    /// Every public event is raised only after a null check, so with no subscribers the callbacks
    /// still log and update ping state.
    /// </summary>
    public static event OnConnectEventHandler OnGameClientConnect;
    public static event OnDisconnectEventHandler OnGameClientDisconnect;
    public static event OnErrorEventHandler OnGameClientError;
    public static event OnMessageEventHandler OnGameClientMessage;
    public static event OnErrorMessageEventHandler OnGameClientErrorMessage;
    public static event OnConnectEventHandler OnFightClientConnect;
    public static event OnDisconnectEventHandler OnFightClientDisconnect;
    public static event OnErrorEventHandler OnFightClientError;
    public static event OnMessageEventHandler OnFightClientMessage;
    public static event OnErrorMessageEventHandler OnFightClientErrorMessage;
    public static event OnSendMessageEventHandler OnClientSendMessage;
    public static event OnPingEventHandler OnGameClientPing;
    public static event OnPingEventHandler OnFightClientPing;
    public static event OnPingOverThresholdEventHandler OnGameClientPingOverThreshold;
    public static event OnPingOverThresholdEventHandler OnFightClientPingOverThreshold;

    // Configs

    public static int PingInterval { get; private set; }
    public static int PingWarnTimeout { get; private set; }
    public static int PingCloseTimeout { get; private set; }
    public static float ReconnectionDelay { get; private set; }
    public static float ReconnectionRandomDelay { get; private set; }
    /// <summary>
    /// Thresholds are read as int configs and stored as float, then compared with the integer mean
    /// ping: a threshold of 200 fires at a mean of 201 but not at 200.
    /// </summary>
    public static float GameClientPingThreshold { get; private set; }
    public static float FightClientPingThreshold { get; private set; }
    /// <summary>
    /// Number of samples in each ping window. UpdateClientPingHistory divides by this minus two, so
    /// it must be at least 3.
    /// </summary>
    public static int PingHistoryLength { get; private set; }

    // State

    public static bool Initialised { get; private set; }

    // Other vars

    static NetworkClient gameClient;
    static NetworkClient fightClient;
    /// <summary>
    /// host and port come from config and serve only the Game client. ConnectFightClient takes its
    /// own host and port parameters, which hide these fields.
    /// </summary>
    static string host;
    static int port;

    /// <summary>
    /// Sliding windows of the most recent raw ping samples for each client. They are cleared on
    /// connect, so a new connection never averages samples from an old one.
    /// </summary>
    static Queue<int> gameClientPingHistory;
    static Queue<int> fightClientPingHistory;

    // Before sending a SelectClass/SelectDye/SelectEquipment message the Game server asks the Fight server
    // to validate if the user is not currently fighting. Since there is a delay with server communication,
    // the user might want to send another similar message within the request window, so those messages need
    // to be withheld and sent after the Game server confirms those can be sent. However the fight could have
    // started afterwards (ex: betting), so the Game server might return a (correct but legacy) invalid message
    // error. If that happens we need to resend the last (legacy) message

    static bool lastClientCommandIsGame; // Was last command sent to gameClient or fightClient?
    /// <summary>
    /// lastClient, lastCommand and lastData are overwritten by every send on either client, so they
    /// always describe the latest message, whichever server it went to.
    /// </summary>
    static NetworkClient lastClient;
    static ClientCommand lastCommand;
    /// <summary>
    /// lastData is the same dictionary object handed to NetworkClient.Send, version key included.
    /// </summary>
    static Dictionary<string, object> lastData;

    /// <summary>
    /// Reads every config value, then creates the Game client before the Fight client. Each client
    /// has all four handlers attached before its own Init call.
    /// </summary>
    public static void Init()
    {
      if (Initialised)
      {
        return;
      }
      Initialised = true;

      // These settings are read once here. Changing the config afterwards has no effect until the
      // app restarts, because the Initialised guard stops a second read.
      PingInterval = ConfigManager.GetConfig<int>("aite_ping_interval");
      PingWarnTimeout = ConfigManager.GetConfig<int>("aite_ping_warn_timeout");
      PingCloseTimeout = ConfigManager.GetConfig<int>("aite_ping_close_timeout");

      ReconnectionDelay = ConfigManager.GetConfig<float>("reconnection_delay");
      ReconnectionRandomDelay = ConfigManager.GetConfig<float>("reconnection_random_delay");

      GameClientPingThreshold = ConfigManager.GetConfig<int>("aite_ping_threshold");
      FightClientPingThreshold = ConfigManager.GetConfig<int>("aite_fight_ping_threshold");
      PingHistoryLength = ConfigManager.GetConfig<int>("ping_history_length");
      // The queue capacity is only a starting size. UpdateClientPingHistory is what enforces the
      // length limit.
      gameClientPingHistory = new Queue<int>(PingHistoryLength);
      fightClientPingHistory = new Queue<int>(PingHistoryLength);

      host = ConfigManager.GetConfig<string>("aite_host");
      port = ConfigManager.GetConfig<int>("aite_port");

      // Both clients come from the same prefab and differ only in the handlers attached and the
      // name passed to Init.
      var prefab = Resources.Load<GameObject>("Prefabs/Network/NetworkClient");

      var gameObj = GameObject.Instantiate(prefab);
      gameClient = gameObj.GetComponent<NetworkClient>();
      gameClient.OnConnect += GameClientOnConnect;
      gameClient.OnDisconnect += GameClientOnDisconnect;
      gameClient.OnError += GameClientOnError;
      gameClient.OnMessage += GameClientOnMessage;
      gameClient.Init("GameNetworkClient");

      var fightObj = GameObject.Instantiate(prefab);
      fightClient = fightObj.GetComponent<NetworkClient>();
      fightClient.OnConnect += FightClientOnConnect;
      fightClient.OnDisconnect += FightClientOnDisconnect;
      fightClient.OnError += FightClientOnError;
      fightClient.OnMessage += FightClientOnMessage;
      fightClient.Init("FightNetworkClient");
    }

    /// <summary>
    /// Closes the Game client, then the Fight client. Either close is skipped if Init has not run.
    /// </summary>
    public static void CloseClients()
    {
      CloseGameClient();
      CloseFightClient();
    }

    // Communication with servers handling

    // Public methods to connect to servers

    public static void ConnectGameClient()
    {
      // Throws NullReferenceException if Init has not run, because gameClient is still null.
      gameClient.Connect(host, port);
    }

    public static void CloseGameClient()
    {
      if (gameClient != null)
      {
        gameClient.Close();
      }
    }

    /// <summary>
    /// Unlike the Game client, the Fight server address is supplied on each call, so each fight
    /// connection can target a different server.
    /// </summary>
    public static void ConnectFightClient(string host, int port)
    {
      fightClient.Connect(host, port);
    }

    public static void CloseFightClient()
    {
      if (fightClient != null)
      {
        fightClient.Close();
      }
    }

    // Sending a message through the Game client connection
    // Calling with no `data` sends a message with no argument to the server
    static void SendToGameClient(ClientCommand command, Dictionary<string, object> data = null)
    {
      // Listeners see the command and the caller's data before the version key is added. When no
      // data was given they receive null.
      if (OnClientSendMessage != null)
      {
        OnClientSendMessage(command, data);
      }

      // A new dictionary is created so that commands with no arguments, such as GetShop, still
      // carry the version key.
      if (data == null)
      {
        data = new Dictionary<string, object>();
      }
      // Add throws if the dictionary already holds an smv key, so callers must never supply one.
      // It also changes the caller's dictionary, which listeners still hold by reference.
      data.Add("smv", StaticModelManager.Version);

      // The record is written before Send, so it reflects this message even if Send then throws.
      lastClient = gameClient;
      lastCommand = command;
      lastData = data;
      gameClient.Send(command, data);
    }

    /// <summary>
    /// Coroutine: the caller must run it with a MonoBehaviour's StartCoroutine. WaitForSeconds uses
    /// scaled time, so a Time.timeScale of 0 holds the message back until time resumes.
    /// </summary>
    public static IEnumerator DelayedSendToGameClient(float delay, ClientCommand command, Dictionary<string, object> data = null)
    {
      yield return new WaitForSeconds(delay);

      SendToGameClient(command, data);
    }

    // Sending a message through the Fight client connection
    // Calling with no `data` sends a message with no argument to the server
    static void SendToFightClient(ClientCommand command, Dictionary<string, object> data = null)
    {
      // Same steps as SendToGameClient, but the record and the send target fightClient.
      if (OnClientSendMessage != null)
      {
        OnClientSendMessage(command, data);
      }

      if (data == null)
      {
        data = new Dictionary<string, object>();
      }
      data.Add("smv", StaticModelManager.Version);

      lastClient = fightClient;
      lastCommand = command;
      lastData = data;
      fightClient.Send(command, data);
    }

    /// <summary>
    /// Sends the recorded command and dictionary again on the client it last went to. The indexer
    /// refreshes the version because the key is already present and Add would throw. Nothing is
    /// sent before the first message has gone out, or when the last command was FightInit, whether
    /// from a fighter or an observer.
    /// </summary>
    public static void SendLastClientMessage()
    {
      if (lastClient != null && lastCommand != ClientCommand.FightInit && lastData != null)
      {
        lastData["smv"] = StaticModelManager.Version;
        lastClient.Send(lastCommand, lastData);
      }
    }

    // Game client callbacks

    static void GameClientOnConnect(NetworkClient source, bool isReconnection)
    {
      Debug.Log(string.Format("GameClientOnConnect isReconnection: {0}", isReconnection));

      // Plays the connect sound with the Game client label.
      Audio.AudioManager.TriggerAudioEvent("appConnect", "game");

      // Enables reconnect-on-disconnection each time the Game client connects. The Fight connect
      // handler does not make this call.
      gameClient.SwitchReconnectOnDisconnection(true);

      if (OnGameClientConnect != null)
      {
        OnGameClientConnect(isReconnection);
      }

      // History is cleared before the ping handlers are attached, so the first mean comes only
      // from this connection's samples. The disconnect handler removes the same two subscriptions.
      ClearPingHistory(gameClientPingHistory);
      source.OnPing += GameClientOnPing;
      source.OnPingWarnTimeout += GameClientOnPingWarnTimeout;
    }

    static void GameClientOnPing(NetworkClient source, int ping)
    {
      // Returns -1 until the window is full. With a length of 5, the first four pings after a
      // connect raise no event.
      int meanPing = UpdateClientPingHistory(ping, gameClientPingHistory);
      if (meanPing == -1)
      {
        return;
      }

      if (OnGameClientPing != null)
      {
        OnGameClientPing(meanPing);
      }

      // Fires on every full-window sample whose mean is above the threshold, not once per
      // crossing, so listeners may receive it many times in a row.
      if (meanPing > GameClientPingThreshold && OnGameClientPingOverThreshold != null)
      {
        OnGameClientPingOverThreshold();
      }
    }

    static void GameClientOnPingWarnTimeout(NetworkClient source)
    {
      // A warn timeout reuses the over-threshold event, so listeners cannot tell it apart from a
      // high mean.
      if (OnGameClientPingOverThreshold != null)
      {
        OnGameClientPingOverThreshold();
      }
    }

    static void GameClientOnDisconnect(NetworkClient source)
    {
      Debug.LogWarning("GameClientOnDisconnect");

      Audio.AudioManager.TriggerAudioEvent("appDisconnect", "game");

      // Clearing here and again on connect means a reconnection always starts with an empty
      // window.
      gameClientPingHistory.Clear();
      // Unsubscribing is needed because the connect handler subscribes again. Without it, each
      // reconnect would add another handler and count every ping more than once.
      source.OnPing -= GameClientOnPing;
      source.OnPingWarnTimeout -= GameClientOnPingWarnTimeout;

      if (OnGameClientDisconnect != null)
      {
        OnGameClientDisconnect();
      }
    }

    static void GameClientOnError(NetworkClient source, NetworkError error, string errorCode)
    {
      // Logged as an error whether or not anyone listens to OnGameClientError.
      Debug.LogError(string.Format("GameClientOnError {0} {1}", error, errorCode));

      if (OnGameClientError != null)
      {
        OnGameClientError(error, errorCode);
      }
    }

    // An OnMessage event is sent if the received data has a valid command attribute
    // The `id` attribute of the data (used for message validation) is not sent, as it's assumed not to be used downstream
    static void GameClientOnMessage(NetworkClient source, ServerCommand command, object data = null)
    {
      // Pong replies are not logged. All other commands are.
      if (command != ServerCommand.Pong)
      {
        Debug.Log(string.Format("GameClientOnMessage {0}", command));
      }

      // Error messages go only to the error-message event and never reach OnGameClientMessage.
      // With no error listeners they are dropped without any log line.
      if (command == ServerCommand.Error)
      {
        if (OnGameClientErrorMessage != null)
        {
          var errorMessage = data as ErrorMessage;
          // ServerError.Server is not logged as a warning here. Other kinds are, together with the
          // command that failed.
          if (errorMessage.error != ServerError.Server)
          {
            Debug.LogWarning(string.Format("GameClientOnMessage {0} error for command {1}", errorMessage.error.ToString(), errorMessage.command.ToString()));
          }

          OnGameClientErrorMessage(errorMessage.error, errorMessage.command);
        }
      }
      else if (OnGameClientMessage != null)
      {
        OnGameClientMessage(command, data);
      }
    }

    // Fight client callbacks

    static void FightClientOnConnect(NetworkClient source, bool isReconnection)
    {
      Debug.Log("FightClientOnConnect");

      // Same flow as the Game connect handler, with the fight label on the sound and no change to
      // reconnect-on-disconnection.
      Audio.AudioManager.TriggerAudioEvent("appConnect", "fight");

      if (OnFightClientConnect != null)
      {
        OnFightClientConnect(isReconnection);
      }

      // Cleared before subscribing, for the same reason as on the Game client.
      ClearPingHistory(fightClientPingHistory);
      source.OnPing += FightClientOnPing;
      source.OnPingWarnTimeout += FightClientOnPingWarnTimeout;
    }

    static void FightClientOnPing(NetworkClient source, int ping)
    {
      int meanPing = UpdateClientPingHistory(ping, fightClientPingHistory);
      if (meanPing == -1)
      {
        return;
      }

      if (OnFightClientPing != null)
      {
        OnFightClientPing(meanPing);
      }

      // Compared against the fight threshold, which is configured separately from the Game one.
      if (meanPing > FightClientPingThreshold && OnFightClientPingOverThreshold != null)
      {
        OnFightClientPingOverThreshold();
      }
    }

    static void FightClientOnPingWarnTimeout(NetworkClient source)
    {
      if (OnFightClientPingOverThreshold != null)
      {
        OnFightClientPingOverThreshold();
      }
    }

    static void FightClientOnDisconnect(NetworkClient source)
    {
      Debug.LogWarning("FightClientOnDisconnect");

      Audio.AudioManager.TriggerAudioEvent("appDisconnect", "fight");

      // The same subscription pairing as the Game client, so each fight connect and disconnect
      // adds and removes one pair of handlers.
      ClearPingHistory(fightClientPingHistory);
      source.OnPing -= FightClientOnPing;
      source.OnPingWarnTimeout -= FightClientOnPingWarnTimeout;

      if (OnFightClientDisconnect != null)
      {
        OnFightClientDisconnect();
      }
    }

    static void FightClientOnError(NetworkClient source, NetworkError error, string errorCode)
    {
      Debug.LogError(string.Format("FightClientOnError {0} {1}", error, errorCode));

      if (OnFightClientError != null)
      {
        OnFightClientError(error, errorCode);
      }
    }

    // An OnMessage event is sent if the received data has a valid command attribute
    // The `id` attribute of the data (used for message validation) is not sent, as it's assumed not to be used downstream
    static void FightClientOnMessage(NetworkClient source, ServerCommand command, object data = null)
    {
      // FightUpdate is left out of the log, where the Game handler leaves out Pong instead.
      if (command != ServerCommand.FightUpdate)
      {
        Debug.Log(string.Format("FightClientOnMessage {0}", command));
      }

      // Routed exactly as on the Game client: errors go only to the fight error-message event,
      // everything else to the fight message event.
      if (command == ServerCommand.Error)
      {
        if (OnFightClientErrorMessage != null)
        {
          var errorMessage = data as ErrorMessage;
          if (errorMessage.error != ServerError.Server)
          {
            Debug.LogWarning(string.Format("FightClientOnMessage {0} error for command {1}", errorMessage.error.ToString(), errorMessage.command.ToString()));
          }

          OnFightClientErrorMessage(errorMessage.error, errorMessage.command);
        }
      }
      else if (OnFightClientMessage != null)
      {
        OnFightClientMessage(command, data);
      }
    }

    // Game client commands

    public static readonly Dictionary<ClientCommand, string> CLIENT_COMMAND_ERROR_MAP = new Dictionary<ClientCommand, string>
    {
      { ClientCommand.StartMatchmaking,     "command_error_content" },
      { ClientCommand.CancelMatchmaking,    "command_error_content" },
      { ClientCommand.UpgradeTactic,        "command_error_content" },
      { ClientCommand.SetUserName,          "command_error_content" },
      { ClientCommand.GetTournament,        "command_error_content" },
      { ClientCommand.GetTournamentFightHost,        "command_error_content" },
      { ClientCommand.UnlockReward,         "command_error_content" },
      { ClientCommand.OpenReward,           "command_error_content" },
      { ClientCommand.GetShop,              "command_error_content" },
      { ClientCommand.GetTopWorldLeaderboard,   "command_error_content" },
      { ClientCommand.GetTopRegionLeaderboard,  "command_error_content" },
      { ClientCommand.GetTopGuildLeaderboard,   "command_error_content" },
      { ClientCommand.GetLeagueLeaderboard,   "command_error_content" },
      { ClientCommand.GetHallOfFame,        "command_error_content" },
      { ClientCommand.CompleteTutorialStep, "command_error_content" },
      { ClientCommand.GetFight,             "command_error_content" },
      { ClientCommand.GetTournamentFight,             "command_error_content" },
      { ClientCommand.FightInit,            "command_error_content" },
      { ClientCommand.FightCancel,          "command_error_content" },
      { ClientCommand.FightReady,           "command_error_content" },
      { ClientCommand.FightComplete,        "command_error_content" },
      { ClientCommand.TournamentFightInit,  "command_error_content" }
    };

    public static void SendCheckUserPlatformCredentialMessage(string platformUserId, string platformUserName)
    {
      // Credentials go under the keys id and name, while the init messages use platformUserId and
      // platformUserName.
      SendToGameClient(ClientCommand.CheckUserPlatformCredentials, new Dictionary<string, object>
        {
          { "id", platformUserId },
          { "name", platformUserName }
        });
    }

    public static void SendGameFirstInitMessage(string platform, string deviceId, int clientVersion, int staticModelVersion, string language, int timeZone, string platformUserId = "", string platformUserName = "")
    {
      var data = new Dictionary<string, object>
        {
          { "platform", platform },
          { "deviceId", deviceId },
          { "clientVersion", clientVersion },
          { "staticModelVersion", staticModelVersion },
          { "language", language },
          { "timeZone", timeZone }
        };

      // Platform credentials are added only when both are non-empty. An id with an empty name
      // sends neither key.
      if (!string.IsNullOrEmpty(platformUserId) && !string.IsNullOrEmpty(platformUserName))
      {
        data.Add("platformUserId", platformUserId);
        data.Add("platformUserName", platformUserName);
      }

      SendToGameClient(ClientCommand.GameFirstInit, data);
    }

    public static void SendGameInitMessage(int userId, string userUid, int clientVersion, int staticModelVersion, string language, int timeZone, string platformUserId = "", string platformUserName = "", int previousUserId = -1)
    {
      // Identifies an existing user by id and uid, where SendGameFirstInitMessage sends a platform
      // and device id instead.
      var data = new Dictionary<string, object>
        {
          { "id", userId },
          { "uid", userUid },
          { "clientVersion", clientVersion },
          { "staticModelVersion", staticModelVersion },
          { "language", language },
          { "timeZone", timeZone }
        };

      if (!string.IsNullOrEmpty(platformUserId) && !string.IsNullOrEmpty(platformUserName))
      {
        data.Add("platformUserId", platformUserId);
        data.Add("platformUserName", platformUserName);
        // previousUserId is sent only together with platform credentials, and only when it differs
        // from the -1 default.
        if (previousUserId != -1)
        {
          data.Add("previousUserId", previousUserId);
        }
      }

      SendToGameClient(ClientCommand.GameInit, data);
    }

    public static void SendGamePlatformInitMessage(string platformUserId, string platformUserName, string deviceId, int clientVersion, int staticModelVersion, string language, int timeZone)
    {
      // Platform id and name are always included here, even when empty, unlike the conditional
      // handling in the other two init messages.
      var data = new Dictionary<string, object>
        {
          { "platformUserId", platformUserId },
          { "platformUserName", platformUserName },
          { "deviceId", deviceId },
          { "clientVersion", clientVersion },
          { "staticModelVersion", staticModelVersion },
          { "language", language },
          { "timeZone", timeZone }
        };

      SendToGameClient(ClientCommand.GamePlatformInit, data);
    }

    public static void SendReportCrash(string crashReportText, long crashReportTime)
    {
      // The crash text goes under data and the long timestamp under time, without checking either.
      SendToGameClient(ClientCommand.ReportCrash, new Dictionary<string, object>
        {
          { "data", crashReportText },
          { "time", crashReportTime }

        });
    }

    public static void SendStartMatchmakingMessage()
    {
      SendToGameClient(ClientCommand.StartMatchmaking);
    }

    public static void SendCancelMatchmakingMessage()
    {
      SendToGameClient(ClientCommand.CancelMatchmaking);
    }

    [System.Obsolete("Use `SendSelectClassTacticsMessage`")]
    public static void SendSelectClassMessage(int index)
    {
      SendToGameClient(ClientCommand.SelectClass, new Dictionary<string, object>
        {
          { "index", index }
        });
    }

    [System.Obsolete("Use `SendSelectClassTacticsMessage`")]
    public static void SendSelectTacticMessage(string tacticId, int index)
    {
      SendToGameClient(ClientCommand.SelectTactic, new Dictionary<string, object>
        {
          { "id", tacticId },
          { "index", index }
        });
    }

    public static void SendSelectClassTacticsMessage(int classIndex = -1, List<Dictionary<string, object>> tactics = null)
    {
      // Starts empty so either part can be left out. With both defaults, the message carries only
      // the version key.
      var data = new Dictionary<string, object>();

      // A negative index, including the -1 default, leaves the class out. Index 0 is valid and is
      // sent.
      if (classIndex >= 0)
      {
        data.Add("classIndex", classIndex);
      }

      // The tactic dictionaries are stored as given, so the caller must not change them before the
      // send completes.
      if (tactics != null)
      {
        data.Add("tactics", tactics);
      }

      SendToGameClient(ClientCommand.SelectClassTactics, data);
    }

    // Used in the fighting scene to evolve a tactic
    // This is a Game message because this process can happen in between rounds
    // The `index` argument is not used, as new progress is returned through the user data
    public static void SendUpgradeTacticMessage(string tacticId)
    {
      // Sends only the tactic id, on the Game connection even during a fight.
      SendToGameClient(ClientCommand.UpgradeTactic, new Dictionary<string, object>
        {
          { "id", tacticId }
        });
    }

    [System.Obsolete("Use `SendSelectCustomisationMessage`")]
    public static void SendSelectEquipmentMessage(string equipmentId)
    {
      SendToGameClient(ClientCommand.SelectEquipment, new Dictionary<string, object>
        {
          { "id", equipmentId }
        });
    }

    // Used in the fighting scene to upgrade an equipment
    // This is a Game message because this process can happen in between rounds
    // The `index` argument is not used, as new progress is returned through the user data
    public static void SendUpgradeEquipmentMessage(string equipmentId)
    {
      SendToGameClient(ClientCommand.UpgradeEquipment, new Dictionary<string, object>
        {
          { "id", equipmentId }
        });
    }

    [System.Obsolete("Use `SendSelectCustomisationMessage`")]
    public static void SendSelectDyeMessage(string dye0Id, string dye1Id)
    {
      SendToGameClient(ClientCommand.SelectDye, new Dictionary<string, object>
        {
          { "dye0Id", dye0Id },
          { "dye1Id", dye1Id }
        });
    }

    [System.Obsolete("Use `SendSelectCustomisationMessage`")]
    public static void SendSelectEmoteMessage(string emoteId, int index)
    {
      SendToGameClient(ClientCommand.SelectEmote, new Dictionary<string, object>
        {
          { "id", emoteId },
          { "index", index }
        });
    }

    public static void SendSelectCustomisationMessage(List<string> equipmentIds = null, string dye0Id = "", string dye1Id = "", List<string> emoteIds = null, List<int> emoteIndexes = null)
    {
      var data = new Dictionary<string, object>();

      if (equipmentIds != null)
      {
        data.Add("equipmentIds", equipmentIds);
      }

      // Dyes are sent as a pair: if either id is empty, neither is included.
      if (!string.IsNullOrEmpty(dye0Id) && !string.IsNullOrEmpty(dye1Id))
      {
        data.Add("dye0Id", dye0Id);
        data.Add("dye1Id", dye1Id);
      }

      // Emotes are included only as two non-empty lists of equal length; 2 ids with 1 index are
      // dropped entirely. The lists are stored by reference.
      if (emoteIds != null && emoteIndexes != null && emoteIds.Count == emoteIndexes.Count && emoteIds.Count > 0)
      {
        data.Add("emoteIds", emoteIds);
        data.Add("emoteIndexes", emoteIndexes);
      }

      SendToGameClient(ClientCommand.SelectCustomisation, data);
    }

    public static void SendSetUserNameMessage(string name)
    {
      SendToGameClient(ClientCommand.SetUserName, new Dictionary<string, object>
        {
          { "name", name }
        });
    }

    public static void SendSetUserFBIdMessage(string fBId)
    {
      SendToGameClient(ClientCommand.SetUserFBId, new Dictionary<string, object>
        {
          { "id", fBId }
        });
    }

    public static void SendSetUserSNSTokenMessage(string sNSToken, string sNSArn)
    {
      // The token and arn are sent exactly as given, without any check for empty values.
      SendToGameClient(ClientCommand.SetUserSNSTokens, new Dictionary<string, object>
        {
          { "token", sNSToken },
          { "arn", sNSArn }
        });
    }

    public static void SendClearUserPlatformCredentialMessage()
    {
      SendToGameClient(ClientCommand.ClearUserPlatformCredentials);
    }

    public static void SendGetMessagesMessage(bool clear)
    {
      // The clear flag is always sent, whether it is true or false.
      SendToGameClient(ClientCommand.GetMessages, new Dictionary<string, object>
        {
          { "clear", clear }
        });
    }

    public static void SendGetFeedMessage()
    {
      SendToGameClient(ClientCommand.GetFeed);
    }

    public static void SendGetTournamentMessage()
    {
      SendToGameClient(ClientCommand.GetTournament);
    }

    public static void SendGetTournamentFightHostMessage(int fightId)
    {
      SendToGameClient(ClientCommand.GetTournamentFightHost, new Dictionary<string, object>
        {
          { "id", fightId }
        });
    }

    public static void SendUnlockRewardMessage(int rewardId)
    {
      SendToGameClient(ClientCommand.UnlockReward, new Dictionary<string, object>
        {
          { "id", rewardId }
        });
    }

    public static void SendOpenRewardMessage(int rewardId)
    {
      SendToGameClient(ClientCommand.OpenReward, new Dictionary<string, object>
        {
          { "id", rewardId }
        });
    }

    public static void SendGetShopMessage()
    {
      SendToGameClient(ClientCommand.GetShop);
    }

    public static void SendBuyTacticMessage(string sMTacticId, int xPAmout)
    {
      // The xp key carries the caller's amount unchanged.
      SendToGameClient(ClientCommand.BuyTactic, new Dictionary<string, object> {
        {"id", sMTacticId},
        {"xp", xPAmout}
       });
    }

    public static void SendBuyRewardMessage(string sMRewardId)
    {
      SendToGameClient(ClientCommand.BuyReward, new Dictionary<string, object> {
         {"id", sMRewardId},
      });
    }

    public static void SendBuySoftCurrencyMessage(string iAPSoftId)
    {
      SendToGameClient(ClientCommand.BuySoftCurrency, new Dictionary<string, object> {
          {"id", iAPSoftId},
      });
    }

    public static void SendBuySoftCurrencyAmountMessage(int amount)
    {
      SendToGameClient(ClientCommand.BuySoftCurrencyAmount, new Dictionary<string, object> {
          {"amount", amount},
      });
    }

    // Used for all hard currency purchases (apple and google)
    public static void SendBuyHardCurrencyMessage(string iAHardId, string transactionId, object receipt)
    {
      // receipt is typed as object, so its shape is passed through as the caller built it.
      SendToGameClient(ClientCommand.BuyHardCurrency, new Dictionary<string, object> {
        {"id", iAHardId},
        {"transactionId", transactionId},
        {"receipt", receipt}
       }
     );
    }

    public static void SendGetTopWorldLeaderboardMessage()
    {
      SendToGameClient(ClientCommand.GetTopWorldLeaderboard);
    }

    public static void SendGetTopRegionLeaderboardMessage()
    {
      SendToGameClient(ClientCommand.GetTopRegionLeaderboard);
    }

    public static void SendGetTopGuildLeaderboardMessage()
    {
      SendToGameClient(ClientCommand.GetTopGuildLeaderboard);
    }

    public static void SendGetLeagueLeaderboardMessage()
    {
      SendToGameClient(ClientCommand.GetLeagueLeaderboard);
    }

    public static void SendGetHallOfFameMessage()
    {
      SendToGameClient(ClientCommand.GetHallOfFame);
    }

    public static void SendCompleteTutorialStepMessage(bool skip = false)
    {
      // A normal completion sends no arguments. A skip adds skip set to true, so the key appears
      // only when skipping.
      if (!skip)
      {
        SendToGameClient(ClientCommand.CompleteTutorialStep);
      }
      else
      {
        SendToGameClient(ClientCommand.CompleteTutorialStep, new Dictionary<string, object> {
        {"skip", true}, });
      }
    }

    public static void SendGetFightMessage(int fightId)
    {
      SendToGameClient(ClientCommand.GetFight, new Dictionary<string, object>
        {
          { "id", fightId }
        });
    }

    public static void SendGetTournamentFightMessage(int tournamentFightId)
    {
      SendToGameClient(ClientCommand.GetTournamentFight, new Dictionary<string, object>
        {
          { "id", tournamentFightId }
        });
    }

    // Fight client commands

    public static void SendFighterFightInitMessage(int userId, string userUid, string token)
    {
      // A fighter joins with a token, while an observer joins with the same command under an
      // observerToken key. Neither is repeated by SendLastClientMessage.
      SendToFightClient(ClientCommand.FightInit, new Dictionary<string, object>
        {
          { "id", userId },
          { "uid", userUid },
          { "token", token }
        });
    }

    public static void SendObserverFightInitMessage(int userId, string userUid, string observerToken)
    {
      SendToFightClient(ClientCommand.FightInit, new Dictionary<string, object>
        {
          { "id", userId },
          { "uid", userUid },
          { "observerToken", observerToken }
        });
    }

    public static void SendFightCancelMessage()
    {
      // No arguments, so only the version key is sent.
      SendToFightClient(ClientCommand.FightCancel);
    }

    public static void SendFightReadyMessage()
    {
      SendToFightClient(ClientCommand.FightReady);
    }

    // This message works for both Fighters and Observers
    public static void SendFightTacticMessage(string tacticId)
    {
      // The same message shape is used whether the sender is a fighter or an observer.
      SendToFightClient(ClientCommand.FightTactic, new Dictionary<string, object>
        {
          { "id", tacticId }
        });
    }

    // This message works for both Fighters and Observers
    public static void SendFightChatMessage(string message)
    {
      SendToFightClient(ClientCommand.FightChat, new Dictionary<string, object>
        {
          { "message", message }
        });
    }

    // This message works for both Fighters and Observers
    public static void SendFightEmoteMessage(string emoteId)
    {
      SendToFightClient(ClientCommand.FightEmote, new Dictionary<string, object>
        {
          { "id", emoteId }
        });
    }

    public static void SendFightCompleteMessage(FightResult fightResult, uint tickCount, string fightLocalData = "")
    {
      // Each round becomes a dictionary holding its result type cast to int and its duration. Two
      // rounds give a two-item list in the order of fightResult.RoundResults.
      var roundResults = new List<object>();
      foreach (var roundResult in fightResult.RoundResults)
      {
        roundResults.Add(new Dictionary<string, object>
        {
          { "result",  (int)roundResult.ResultType },
          { "duration",  roundResult.Duration }
        });
      }

      // tickCount is sent as the uint the caller passed.
      var data = new Dictionary<string, object>
        {
          { "results", roundResults },
          { "tickCount", tickCount }
        };

      // Local fight data is attached only when non-empty. The default empty string leaves out the
      // data key.
      if (!string.IsNullOrEmpty(fightLocalData))
      {
        data.Add("data", fightLocalData);
      }

      SendToFightClient(ClientCommand.FightComplete, data);
    }

    // Other commands (for developer use)

    public static void SendFightSateMessage(int round, int timeLeft, float health0, float health1, float special0, float special1)
    {
      // Sends a snapshot of the round, the time left and both fighters' health and special values.
      SendToFightClient(ClientCommand.FightState, new Dictionary<string, object>
        {
          { "round", round },
          { "timeLeft", timeLeft },
          { "health0", health0 },
          { "health1", health1 },
          { "special0", special0 },
          { "special1", special1 }
        });
    }

    // New tournament system

    public static void SendFighterTournamentFightInitMessage(int userId, string userUid, int fightId)
    {
      // Sends fightId where FightInit would send a token. Because its command is not FightInit,
      // SendLastClientMessage will resend it.
      SendToFightClient(ClientCommand.TournamentFightInit, new Dictionary<string, object>{
          { "id", userId },
          { "uid", userUid },
          { "fightId", fightId }
        });
    }

    // Map node / campaign

    public static void SendEnterMapNode(int mapNodeIndex)
    {
      // Map node index and stage/opponent ids are sent as given, without a range check.
      SendToGameClient(ClientCommand.EnterMapNode, new Dictionary<string, object>
        {
          { "index", mapNodeIndex }
        });
    }

    public static void SendGetMapNodeLoot(string stageId, string opponentId)
    {
      SendToGameClient(ClientCommand.GetMapNodeLoot, new Dictionary<string, object>
        {
          { "stageId", stageId },
          { "opponentId", opponentId }
        });
    }

    public static void SendCompleteMapNode(int mapNodeIndex)
    {
      SendToGameClient(ClientCommand.CompleteMapNode, new Dictionary<string, object>
        {
          { "index", mapNodeIndex }
        });
    }

    // Guild

    public static void SendGetUserGuildMessage()
    {
      SendToGameClient(ClientCommand.GetUserGuild);
    }

    public static void SendGetGuildsMessage(string query = "")
    {
      // query defaults to an empty string and is always sent, even when empty.
      SendToGameClient(ClientCommand.GetGuilds, new Dictionary<string, object>() { { "query", query } });
    }

    public static void SendGetGuildMessage(int guildId)
    {
      SendToGameClient(ClientCommand.GetGuild, new Dictionary<string, object>() { { "id", guildId } });
    }

    public static void SendCreateGuildMessage(string name, string description, bool open, int minimumRank, int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye)
    {
      // All nine guild settings are always sent. Badge parts and dyes are plain ints passed
      // through without validation.
      SendToGameClient(ClientCommand.CreateGuild, new Dictionary<string, object>()
        {
          { "name", name },
          { "description", description },
          { "open", open },
          { "minimumRank", minimumRank },
          { "badgeBackground", badgeBackground },
          { "badgeForeground", badgeForeground },
          { "badgeBackgroundDye0", badgeBackgroundDye0 },
          { "badgeBackgroundDye1", badgeBackgroundDye1 },
          { "badgeForegroundDye", badgeForegroundDye }
        }
      );
    }

    public static void SendJoinGuildMessage(int guildId)
    {
      SendToGameClient(ClientCommand.JoinGuild, new Dictionary<string, object>()
        { { "id", guildId } }
      );
    }

    public static void SendLeaveGuildMessage(int guildId)
    {
      SendToGameClient(ClientCommand.LeaveGuild);
    }

    public static void SendTransferGuildMessage(int userId)
    {
      SendToGameClient(ClientCommand.TransferGuild, new Dictionary<string, object>()
      { { "id", userId } }
      );
    }

    public static void SendKickFromGuildMessage(int userId)
    {
      SendToGameClient(ClientCommand.KickFromGuild, new Dictionary<string, object>()
      { { "id", userId } }
      );
    }

    public static void SendGuildChatMessage(string message)
    {
      SendToGameClient(ClientCommand.GuildChat, new Dictionary<string, object>() { { "message", message } });
    }

    public static void SendRequestGuildTacticMessage(string id)
    {
      SendToGameClient(ClientCommand.RequestGuildTactic, new Dictionary<string, object>() { { "id", id } });
    }

    public static void SendDonateGuildTacticMessage(int userId, string tacticId, int tacticXp)
    {
      // Identifies the receiving user, the tactic and the xp amount donated.
      SendToGameClient(ClientCommand.DonateGuildTactic, new Dictionary<string, object>()
      {
        { "userId", userId },
        { "tacticId", tacticId },
        { "tacticXp", tacticXp }
      });
    }

    public static void SendAcceptGuildTacticDonations()
    {
      SendToGameClient(ClientCommand.AcceptGuildTacticDonations);
    }

    // Debug

    public static void DebugCloseGameClient()
    {
      // Passes true to Close, unlike CloseGameClient. There is no null check, so Init must have
      // run.
      gameClient.Close(true);
    }

    public static void DebugCloseFightClient()
    {
      // The fight counterpart of DebugCloseGameClient, with the same need for Init.
      fightClient.Close(true);
    }

    /// <summary>
    /// Both connect handlers and the fight disconnect handler empty the window through this method.
    /// </summary>
    static void ClearPingHistory(Queue<int> pingHistory)
    {
      pingHistory.Clear();
    }

    /// <summary>
    /// Adds one raw sample to a client's window and returns the window's trimmed mean, or -1 while
    /// the window is not yet full.
    /// </summary>
    static int UpdateClientPingHistory(int ping, Queue<int> clientPingHistory)
    {
      // Drops the oldest sample first when the window is full, so the count never goes above
      // PingHistoryLength.
      if (clientPingHistory.Count == PingHistoryLength)
      {
        clientPingHistory.Dequeue();
      }

      clientPingHistory.Enqueue(ping);
      // Not yet full: return the -1 sentinel, which callers treat as no reading.
      if (clientPingHistory.Count < PingHistoryLength)
      {
        return -1;
      }

      // Drops one highest and one lowest sample and averages the rest with integer division. A
      // window of 100, 120, 90, 300 and 110 gives (720 - 300 - 90) / 3 = 110. Only one copy of
      // each extreme is removed, even if it repeats.
      return (clientPingHistory.Sum() - clientPingHistory.Max() - clientPingHistory.Min()) / (clientPingHistory.Count - 2);
    }
  }
}
