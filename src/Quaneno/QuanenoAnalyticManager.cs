/*
 * Turns game state and network traffic into analytics calls. Init writes device facts into custom
 * dimensions and subscribes static handlers to NetworkManager events. After that, connects,
 * disconnects, errors and outgoing client commands become category/action events or exception
 * strings passed to AnalyticManager. ProcessCustomData is the other entry point: it copies the
 * current user's currency and fighter stats onto a hit builder and mirrors them to Firebase as
 * user properties. The only mutable state shared between calls is a static cache of the last value
 * sent per metric index, which skips repeated Firebase writes. No network event is logged until
 * Init has run, and every member is static, so one set of subscriptions serves the whole process.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.Analytics;
using Pellabex.Quaneno.Net;
using Firebase.Analytics;


namespace Pellabex.Quaneno
{

	/// <summary>
	/// Every member is static, so the class works as a module rather than an object. The constants
	/// below are the exact slot numbers and strings that reach the analytics back ends. Changing
	/// one changes how new data lines up with data already recorded under the old value.
	/// </summary>
	public class QuanenoAnalyticManager {

		// Custom Dimensions
		public const int CUSTOM_DIMENSION_INDEX_USER_ID                                        	= 1;
		/// <summary>
		/// Slot numbers passed to AnalyticManager.SetCustomDimension. Init fills slots 3 to 6 from
		/// SystemInfo. The numbering has gaps, so a new dimension needs an explicit unused slot
		/// rather than simply the next integer after the last constant.
		/// </summary>
		public const int CUSTOM_DIMENSION_INDEX_LANGUAGE                                       	= 2;
		public const int CUSTOM_DIMENSION_INDEX_DEVICE_OS                                      	= 3;
		public const int CUSTOM_DIMENSION_INDEX_DEVICE_TYPE                                    	= 4;
		public const int CUSTOM_DIMENSION_INDEX_DEVICE_NAME                                    	= 5;
		public const int CUSTOM_DIMENSION_INDEX_DEVICE_MODEL                                   	= 6;
		public const int CUSTOM_DIMENSION_INDEX_CREATION_DATE                                  	= 7;
		public const int CUSTOM_DIMENSION_INDEX_WORLD_REGION                                  	= 8;
		public const int CUSTOM_DIMENSION_INDEX_SOCIAL_PLATFORM                                = 11;
		public const int CUSTOM_DIMENSION_INDEX_GROUP                                       	= 20;

		// Custom Metrics
		public const int CUSTOM_METRIC_INDEX_SOFT_CURRENCY                                     	= 1;
		/// <summary>
		/// Metric slots 1 to 10. ProcessCustomData uses each one in two roles: as the hit-builder
		/// metric index and as the key of the Firebase dedup cache. Two metrics sharing a number
		/// would therefore overwrite each other's cached value and suppress each other's updates.
		/// </summary>
		public const int CUSTOM_METRIC_INDEX_HARD_CURRENCY                                     	= 2;
		public const int CUSTOM_METRIC_INDEX_XP                                     			= 3;
		public const int CUSTOM_METRIC_INDEX_LEVEL                                     			= 4;
		public const int CUSTOM_METRIC_INDEX_RANK                                     			= 5;
		public const int CUSTOM_METRIC_INDEX_RANK_POINTS                                     	= 6;
		public const int CUSTOM_METRIC_INDEX_ELO                                     			= 7;
		public const int CUSTOM_METRIC_INDEX_VICTORIES                                     		= 8;
		public const int CUSTOM_METRIC_INDEX_LOSES                                     			= 9;
		public const int CUSTOM_METRIC_INDEX_DRAWS                                     			= 10;

		// Network
		public const string CATEGORY_NETWORK													= "NETWORK";
		/// <summary>
		/// The string value is what gets recorded, not the constant name. The connect handlers
		/// below choose between the CONNECT and RECONNECT constants from their isReconnection flag,
		/// and GAME_CLIENT_DISCONNECT is sent by the game-client disconnect handler.
		/// </summary>
		public const string ACTION_GAME_CLIENT_CONNECT                           				= "GAME_CLIENT_CONNECT";
		public const string ACTION_GAME_CLIENT_RECONNECT                           				= "GAME_CLIENT_RECONNECT";
		public const string ACTION_GAME_CLIENT_DISCONNECT                           			= "GAME_CLIENT_DISCONNECT";
		public const string ACTION_FIGHT_CLIENT_CONNECT                           				= "FIGHT_CLIENT_CONNECT";
		public const string ACTION_FIGHT_CLIENT_RECONNECT                           			= "FIGHT_CLIENT_RECONNECT";
		public const string ACTION_FIGHT_CLIENT_DISCONNECT                           			= "FIGHT_CLIENT_DISCONNECT";

		// Settings
		public const string CATEGORY_APP                                                       	= "APP";
		/// <summary>
		/// Values here do not always match their constant names. For example,
		/// ACTION_CHECK_USER_PLATFORM_CREDENTIALS sends CHECK_USER_PLAT_CRED, so reports must be
		/// searched by the string. FIRST_INIT, INIT and PLATFORM_INIT are logged from the command
		/// switch when the matching ClientCommand goes out.
		/// </summary>
		public const string ACTION_APP_INIT                                                    	= "APP_INIT";
		public const string ACTION_CHECK_USER_PLATFORM_CREDENTIALS                            	= "CHECK_USER_PLAT_CRED";
		public const string ACTION_FIRST_INIT                                                  	= "FIRST_INIT";
		public const string ACTION_INIT                                                        	= "INIT";
		public const string ACTION_PLATFORM_INIT                                               	= "PLATFORM_INIT";
		public const string ACTION_BOOTSTRAP_CONFIG                                           	= "BOOTSTRAP_CONFIG";
		public const string ACTION_BOOTSTRAP_STATIC_MODEL                                     	= "BOOTSTRAP_STATIC_MODEL";
		public const string ACTION_BOOTSTRAP_LOCALISATION                                     	= "BOOTSTRAP_LOCALISATION";
		public const string ACTION_BOOTSTRAP_TACTICS                                     		= "BOOTSTRAP_TACTICS";
		public const string ACTION_BOOTSTRAP_ASSETS                                     		= "BOOTSTRAP_ASSETS";
		public const string ACTION_BOOTSTRAP_NETWORK                                     		= "BOOTSTRAP_NETWORK";
		public const string ACTION_BOOTSTRAP_PLATFORM                                     		= "BOOTSTRAP_PLATFORM";

		// Matchmaking
		public const string CATEGORY_MATCHMAKING                                               	= "MATCHMAKING";
		public const string ACTION_START_MATCHMAKING                                           	= "START_MATCHMAKING";
		public const string ACTION_CANCEL_MATCHMAKING                                          	= "CANCEL_MATCHMAKING";

		// Class and Tactic
		public const string CATEGORY_TACTIC                                                   	= "TACTIC";
		/// <summary>
		/// The command switch logs all four tactic actions under CATEGORY_TACTIC. The selected or
		/// upgraded item's id, or the class id for SELECT_CLASS, is passed as the label.
		/// </summary>
		public const string ACTION_SELECT_CLASS                                                	= "SELECT_CLASS";
		public const string ACTION_SELECT_TACTIC                                               	= "SELECT_TACTIC";
		public const string ACTION_SELECT_CLASS_TACTICS                                        	= "SELECT_CLASS_TACTICS";
		public const string ACTION_UPGRADE_TACTIC                                              	= "UPGRADE_TACTIC";

		// Equipment
		public const string CATEGORY_EQUIPMENT                                               	= "EQUIPMENT";
		public const string ACTION_SELECT_EQUIPMENT                                            	= "SELECT_EQUIPMENT";
		public const string ACTION_UPGRADE_EQUIPMENT                                           	= "UPGRADE_EQUIPMENT";

		// Dye
		public const string CATEGORY_DYE                                                      	= "DYE";
		public const string ACTION_SELECT_DYE                                                  	= "SELECT_DIE";

		// Emote
		public const string CATEGORY_EMOTE                                                    	= "EMOTE";
		public const string ACTION_SELECT_EMOTE                                                	= "SELECT_EMOTE";

		// Dojo
		public const string CATEGORY_DOJO                                                    	= "DOJO";
		public const string ACTION_SELECT_CUSTOMISATION                                        	= "SELECT_CUSTOMISATION";

		// User
		public const string CATEGORY_USER                                                     	= "USER";
		public const string ACTION_SET_USER_NAME                                               	= "SET_USER_NAME";
		public const string ACTION_SET_USER_FB_ID                                              	= "SET_USER_FB_ID";
		public const string ACTION_SET_USER_SNS_TOKENS                                         	= "SET_USER_SNS_TOKENS";
		public const string ACTION_GET_MESSAGES                                                	= "GET_MESSAGES";
		public const string ACTION_GET_FEED                                                    	= "GET_FEED";

		// Tournament
		public const string CATEGORY_TOURNAMENT                                               	= "TOURNAMENT";
		public const string ACTION_GET_TOURNAMENT                                              	= "GET_TOURNAMENT";
		/// <summary>
		/// This constant emits GET_TRNMNT_FIGHT_HOST, a shortened form of its name, under
		/// CATEGORY_TOURNAMENT.
		/// </summary>
		public const string ACTION_GET_TOURNAMENT_FIGHT_HOST                                   	= "GET_TRNMNT_FIGHT_HOST";

		// Reward
		public const string CATEGORY_REWARD                                                    	= "REWARD";
		public const string ACTION_UNLOCK_REWARD                                               	= "UNLOCK_REWARD";
		public const string ACTION_OPEN_REWARD                                                 	= "OPEN_REWARD";

		// Shop
		public const string CATEGORY_SHOP                                                     	= "SHOP";
		/// <summary>
		/// The command switch logs GET_SHOP and the BUY actions. BUY_SOFT_CURRENCY_AMNT is the
		/// string emitted for ACTION_BUY_SOFT_CURRENCY_AMOUNT.
		/// </summary>
		public const string ACTION_GET_SHOP                                                    	= "GET_SHOP";
		public const string ACTION_TRANSACTION_RESTORED                                       	= "TRANSACTION_RESTORED";
		public const string ACTION_INITIATE_PURCHASE                                       		= "INITIATE_PURCHASE";
		public const string ACTION_PROCESS_PURCHASE                                       		= "PROCESS_PURCHASE";
		public const string ACTION_DEFERRED_PURCHASE                                       		= "DEFERRED_PURCHASE";
		public const string ACTION_BUY_TACTIC                                                  	= "BUY_TACTIC";
		public const string ACTION_BUY_REWARD                                                  	= "BUY_REWARD";
		public const string ACTION_BUY_SOFT_CURRENCY                                           	= "BUY_SOFT_CURRENCY";
		public const string ACTION_BUY_SOFT_CURRENCY_AMOUNT                                    	= "BUY_SOFT_CURRENCY_AMNT";
		public const string ACTION_BUY_HARD_CURRENCY                                           	= "BUY_HARD_CURRENCY";

		// Leaderboard
		public const string CATEGORY_LEADERBOARD                                               	= "LEADERBOARD";
		/// <summary>
		/// ACTION_GET_WORLD_LEADERBOARD emits the bare string GET_LEADERBOARD, while its siblings
		/// include their scope in the value. World-leaderboard requests are therefore found under
		/// that unscoped name.
		/// </summary>
		public const string ACTION_GET_WORLD_LEADERBOARD                                       	= "GET_LEADERBOARD";
		public const string ACTION_GET_REGION_LEADERBOARD                                       = "GET_REGION_LEADERBOARD";
		public const string ACTION_GET_GUILD_LEADERBOARD                                       	= "GET_GUILD_LEADERBOARD";
		public const string ACTION_GET_LEAGUE_LEADERBOARD                                      	= "GET_LEAGUE_LEADERBOARD";
		public const string ACTION_GET_HALL_OF_FAME                                   			= "GET_HALL_OF_FAME";

		// Tutorial
		public const string CATEGORY_TUTORIAL                                                 	= "TUTORIAL";
		public const string ACTION_TUTORIAL_COMPLETE_STEP                                      	= "TUTORIAL_COMPLETE_STEP";

		// Guilds
		public const string CATEGORY_GUILDS                                                   	= "GUILDS";
		public const string ACTION_GET_USER_GUILD                                              	= "GET_USER_GUILD";
		public const string ACTION_GET_GUILDS                                                  	= "GET_GUILDS";
		public const string ACTION_GET_GUILD                                                  	= "GET_GUILD";
		public const string ACTION_CREATE_GUILD                                                	= "CREATE_GUILD";
		public const string ACTION_JOIN_GUILD                                                  	= "JOIN_GUILD";
		public const string ACTION_LEAVE_GUILD                                                 	= "LEAVE_GUILD";
		public const string ACTION_TRANSFER_GUILD                                              	= "TRANSFER_GUILD";
		public const string ACTION_KICK_FROM_GUILD                                             	= "KICK_FROM_GUILD";
		public const string ACTION_GUILD_CHAT                                                  	= "GUILD_CHAT";
		public const string ACTION_REQUEST_GUILD_TACTIC                                       	= "REQUEST_GUILD_TACTIC";
		public const string ACTION_DONATE_GUILD_TACTIC                                        	= "DOANTE_GUILD_TACTIC";

		// Map
		public const string CATEGORY_MAP													= "MAP";
		/// <summary>
		/// ENTER and COMPLETE carry the node index as their label, while GET_MAP_NODE_LOOT carries
		/// the stage id. Each reads a different payload key in the command switch.
		/// </summary>
		public const string ACTION_ENTER_MAP_NODE                                           	= "ENTER_MAP_NODE";
		public const string ACTION_GET_MAP_NODE_LOOT                                         	= "GET_MAP_NODE_LOOT";
		public const string ACTION_COMPLETE_MAP_NODE                                           	= "COMPLETE_MAP_NODE";

		// Fight
		public const string CATEGORY_FIGHT                                                  	= "FIGHT";
		public const string ACTION_GET_FIGHT                                                  	= "GET_FIGHT";
		public const string ACTION_GET_TOURNAMENT_FIGHT                                        	= "GET_TOURNAMENT_FIGHT";
		public const string ACTION_FIGHTER_FIGHT_INIT                                          	= "FIGHTER_FIGHT_INIT";
		public const string ACTION_OBSERVER_FIGHT_INIT                                         	= "OBSERVER_FIGHT_INIT";
		public const string ACTION_FIGHT_CANCEL                                             	= "FIGHT_CANCEL";
		public const string ACTION_FIGHT_READY                                             		= "FIGHT_READY";
		public const string ACTION_FIGHT_TACTIC                                             	= "FIGHT_TACTIC";
		public const string ACTION_FIGHT_CHAT                                             		= "FIGHT_CHAT";
		public const string ACTION_FIGHT_EMOTE                                             		= "FIGHT_EMOTE";
		public const string ACTION_FIGHT_COMPLETE                                              	= "FIGHT_COMPLETE";
		/// <summary>
		/// Emitted as T_FIGHT_INIT. The command switch logs it under CATEGORY_FIGHT, not
		/// CATEGORY_TOURNAMENT.
		/// </summary>
		public const string ACTION_TOURNAMENT_FIGHT_INIT                                        = "T_FIGHT_INIT";

		// BugEye
		public const string CATEGORY_BUGEYE                                                  	= "BUGEYE";
		public const string ACTION_VIDEO_PANEL                                                	= "VIDEO_PANEL";
		public const string ACTION_STREAM_STARTING                                           	= "STREAM_STARTING";
		public const string ACTION_STREAM_START                                                	= "STREAM_START";
		public const string ACTION_STREAM_STOP                                                 	= "STREAM_STOP";

		// Private Attributes
		private static NetworkManager.OnConnectEventHandler gameClientConnectHandler			= null;
		private static NetworkManager.OnConnectEventHandler fightClientConnectHandler			= null;
		private static NetworkManager.OnDisconnectEventHandler gameClientDisconnectHandler		= null;
		private static NetworkManager.OnDisconnectEventHandler fightClientDisconnectHandler		= null;
		private static NetworkManager.OnErrorEventHandler gameClientErrorHandler				= null;
		private static NetworkManager.OnErrorEventHandler fightClientErrorHandler				= null;
		private static NetworkManager.OnErrorMessageEventHandler gameClientErrorMessageHandler	= null;
		private static NetworkManager.OnErrorMessageEventHandler fightClientErrorMessageHandler	= null;
		private static NetworkManager.OnSendMessageEventHandler clientSendMessageHandler		= null;

		/// <summary>
		/// Last value written to Firebase per metric index, read and written only by
		/// ProcessFirebaseCustomMetric. It is static and nothing here clears it, so it lasts for
		/// the process lifetime. If Global.User switches to another account with identical stats,
		/// those properties are not sent again.
		/// </summary>
		private static Dictionary<int, int> lastFirebaseMetricValues							= new Dictionary<int, int>();

		//######################  INITIALIZER  ######################
		public static void Init() {
			// Device facts are fixed while the app runs, so they are set once here. The user
			// metrics, by contrast, are rebuilt on every hit in ProcessCustomData.
			AnalyticManager.SetCustomDimension( CUSTOM_DIMENSION_INDEX_DEVICE_OS, "DEVICE_OS", SystemInfo.operatingSystem );
			AnalyticManager.SetCustomDimension( CUSTOM_DIMENSION_INDEX_DEVICE_TYPE, "DEVICE_TYPE", SystemInfo.deviceType.ToString() );
			AnalyticManager.SetCustomDimension( CUSTOM_DIMENSION_INDEX_DEVICE_NAME, "DEVICE_NAME", SystemInfo.deviceName );
			AnalyticManager.SetCustomDimension( CUSTOM_DIMENSION_INDEX_DEVICE_MODEL, "DEVICE_MODEL", SystemInfo.deviceModel );

			// Each call to Init adds one more subscription per event. A second call would log
			// every connect, error and command twice, so Init should run once per process.
			NetworkManager.OnGameClientConnect += NetworkManagerOnGameClientConnect;
			NetworkManager.OnFightClientConnect += NetworkManagerOnFightClientConnect;
			NetworkManager.OnGameClientDisconnect += NetworkManagerOnGameClientDisconnect;
			NetworkManager.OnFightClientDisconnect += NetworkManagerOnFightClientDisconnect;
			NetworkManager.OnGameClientError += NetworkManagerOnGameClientError;
			NetworkManager.OnFightClientError += NetworkManagerOnFightClientError;
			NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
			NetworkManager.OnFightClientErrorMessage += NetworkManagerOnFightClientErrorMessage;
			NetworkManager.OnClientSendMessage += NetworkManagerOnClientSendMessage;
		}

		/// <summary>
		/// Reads Global.User at call time and writes its stats onto the builder the caller is about
		/// to send. The constraint accepts any builder type derived from HitBuilder of itself. The
		/// method returns nothing, so anything SetCustomMetric returns is discarded here.
		/// </summary>
		public static void ProcessCustomData<T>( T hitBuilder ) where T : HitBuilder<T> {
			User user = Global.User;

			// With no user, nothing is set and the hit goes out without these metrics. With a user
			// but no fighter, only the two currency metrics are set.
			if( user != null ) {
				// Hit-builder metrics are written as strings on every call. The Firebase mirror
				// below sends only values that changed since its last write.
				hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_SOFT_CURRENCY, user.SoftCurrency.ToString() );
				hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_HARD_CURRENCY, user.HardCurrency.ToString() );

				ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_SOFT_CURRENCY, "SOFT_CURRENCY", user.SoftCurrency );
				ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_HARD_CURRENCY, "HARD_CURRENCY", user.HardCurrency );

				// Fighter stats are optional and guarded separately, so a user without a fighter
				// still reports currencies.
				UserFighter fighter = user.Fighter;
				if( fighter != null ) {
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_XP, fighter.Xp.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_LEVEL, fighter.Level.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_RANK, fighter.Rank.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_RANK_POINTS, fighter.RankPoints.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_ELO, fighter.Elo.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_VICTORIES, fighter.Victories.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_LOSES, fighter.Loses.ToString() );
					hitBuilder.SetCustomMetric( CUSTOM_METRIC_INDEX_DRAWS, fighter.Draws.ToString() );

					// These literal names become Firebase user property names. They echo the
					// constant suffixes but are separate strings, so renaming a constant does not
					// rename the property.
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_XP, "XP", fighter.Xp );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_LEVEL, "LEVEL", fighter.Level );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_RANK, "RANK", fighter.Rank );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_RANK_POINTS, "RANK_POINTS", fighter.RankPoints );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_ELO, "ELO", fighter.Elo );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_VICTORIES, "VICTORIES", fighter.Victories );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_LOSES, "LOSES", fighter.Loses );
					ProcessFirebaseCustomMetric( CUSTOM_METRIC_INDEX_DRAWS, "DRAWS", fighter.Draws );
				}
			}
		}

		/// <summary>
		/// Sends a metric to Firebase only when it differs from the last value sent for the same
		/// index. Trace: the first call with index 1 and 500 finds no key, caches 500 and sets
		/// SOFT_CURRENCY to "500". A second call with 500 returns early. A later call with 650
		/// overwrites the cache and sends "650".
		/// </summary>
		private static void ProcessFirebaseCustomMetric( int metricIndex, string metricName, int value ) {
			// ContainsKey guards the read because the Dictionary indexer throws
			// KeyNotFoundException for an index never sent. A first sighting therefore always
			// falls through to the write.
			if( lastFirebaseMetricValues.ContainsKey( metricIndex ) && lastFirebaseMetricValues[ metricIndex ] == value ) {
				return;
			}

			// The cache is updated before the Firebase call. If SetUserProperty throws, the value
			// still counts as sent and will not be sent again until it changes.
			lastFirebaseMetricValues[ metricIndex ] = value;

			FirebaseAnalytics.SetUserProperty( metricName, value.ToString() );
		}

		//######################  NETWORK HANDLERS  ######################
		private static void NetworkManagerOnGameClientConnect( bool isReconnection ) {
			// The same handler serves first connections and reconnections, and the flag picks the
			// action. A true flag logs GAME_CLIENT_RECONNECT; false logs GAME_CLIENT_CONNECT.
			if( isReconnection ) {
				AnalyticManager.LogEvent( CATEGORY_NETWORK, ACTION_GAME_CLIENT_RECONNECT );
			} else {
				AnalyticManager.LogEvent( CATEGORY_NETWORK, ACTION_GAME_CLIENT_CONNECT );
			}
		}

		/// <summary>
		/// Mirrors the game-client handler for the fight connection, choosing
		/// FIGHT_CLIENT_RECONNECT or FIGHT_CLIENT_CONNECT from the flag.
		/// </summary>
		private static void NetworkManagerOnFightClientConnect( bool isReconnection ) {
			if( isReconnection ) {
				AnalyticManager.LogEvent( CATEGORY_NETWORK, ACTION_FIGHT_CLIENT_RECONNECT );
			} else {
				AnalyticManager.LogEvent( CATEGORY_NETWORK, ACTION_FIGHT_CLIENT_CONNECT );
			}
		}

		private static void NetworkManagerOnGameClientDisconnect() {
			AnalyticManager.LogEvent( CATEGORY_NETWORK, ACTION_GAME_CLIENT_DISCONNECT );
		}

		/// <summary>
		/// Subscribed in Init but its body is empty, so a fight-client disconnect records nothing,
		/// unlike the game-client disconnect above.
		/// </summary>
		private static void NetworkManagerOnFightClientDisconnect() {
		}

		/// <summary>
		/// Error details are flattened into one exception string: the GCE prefix marks the game
		/// client, followed by the numeric NetworkError and the code. For example, an error whose
		/// value is 3 with code "E7" becomes "GCE 3:E7".
		/// </summary>
		private static void NetworkManagerOnGameClientError( NetworkError error, string errorCode ) {
			AnalyticManager.LogException( string.Format( "GCE {0}:{1}", (int)error, errorCode ), false );
		}

		/// <summary>
		/// Same format as the game-client error, but prefixed FCE so the two connections can be
		/// told apart in exception reports.
		/// </summary>
		private static void NetworkManagerOnFightClientError( NetworkError error, string errorCode ) {
			AnalyticManager.LogException( string.Format( "FCE {0}:{1}", (int)error, errorCode ), false );
		}

		/// <summary>
		/// Server-side errors carry the command that triggered them. Both enums are cast to int, so
		/// reading a report needs the enums' numeric values: ServerError 5 on ClientCommand 12
		/// becomes "GCEM 5:12".
		/// </summary>
		private static void NetworkManagerOnGameClientErrorMessage( ServerError error, ClientCommand command ) {
			AnalyticManager.LogException( string.Format( "GCEM {0}:{1}", (int)error, (int)command ), false );
		}

		/// <summary>
		/// Fight-connection counterpart of the handler above, prefixed FCEM.
		/// </summary>
		private static void NetworkManagerOnFightClientErrorMessage( ServerError error, ClientCommand command ) {
			AnalyticManager.LogException( string.Format( "FCEM {0}:{1}", (int)error, (int)command ), false );
		}

		/// <summary>
		/// Maps each outgoing ClientCommand to one analytics event. Commands without a case fall
		/// out of the switch unlogged. data is the command's payload and defaults to null. Any case
		/// that reads it needs it to be non-null and to contain the key read, since the Dictionary
		/// indexer throws KeyNotFoundException on a missing key.
		/// </summary>
		private static void NetworkManagerOnClientSendMessage( ClientCommand command, Dictionary<string,object> data = null ) {
			switch( command ) {
				// App
				case ClientCommand.GameFirstInit:
					AnalyticManager.LogEvent( CATEGORY_APP, ACTION_FIRST_INIT );
					break;

				case ClientCommand.GameInit:
					AnalyticManager.LogEvent( CATEGORY_APP, ACTION_INIT );
					break;

				case ClientCommand.GamePlatformInit:
					AnalyticManager.LogEvent( CATEGORY_APP, ACTION_PLATFORM_INIT );
					break;

				// Matchmaking
				case ClientCommand.StartMatchmaking:
					AnalyticManager.LogEvent( CATEGORY_MATCHMAKING, ACTION_START_MATCHMAKING );
					break;

				case ClientCommand.CancelMatchmaking:
					AnalyticManager.LogEvent( CATEGORY_MATCHMAKING, ACTION_CANCEL_MATCHMAKING );
					break;

				// Class and Tactic
				case ClientCommand.SelectClass:
					// Logs the class id rather than the raw index, so Global.User and its Fighter
					// must be set. data["index"] must be a boxed int, because unboxing any other
					// numeric type to int throws InvalidCastException. For example, index 2 logs
					// ClassIds[2] as the label.
					AnalyticManager.LogEvent( CATEGORY_TACTIC, ACTION_SELECT_CLASS, Global.User.Fighter.ClassIds[ (int)data[ "index" ] ] );
					break;

				case ClientCommand.SelectTactic:
					// Reading with as string yields null instead of throwing when the stored value
					// is not a string. The event is still logged, just with a null label. The
					// id-based cases below follow the same rule.
					AnalyticManager.LogEvent( CATEGORY_TACTIC, ACTION_SELECT_TACTIC, data[ "id" ] as string );
					break;

				case ClientCommand.SelectClassTactics:
					AnalyticManager.LogEvent( CATEGORY_TACTIC, ACTION_SELECT_CLASS_TACTICS, data[ "classIndex" ] as string );
					break;

				case ClientCommand.UpgradeTactic:
					AnalyticManager.LogEvent( CATEGORY_TACTIC, ACTION_UPGRADE_TACTIC, data[ "id" ] as string );
					break;

				// Equipment
				case ClientCommand.SelectEquipment:
					AnalyticManager.LogEvent( CATEGORY_EQUIPMENT, ACTION_SELECT_EQUIPMENT, data[ "id" ] as string );
					break;

				case ClientCommand.UpgradeEquipment:
					AnalyticManager.LogEvent( CATEGORY_EQUIPMENT, ACTION_UPGRADE_EQUIPMENT, data[ "id" ] as string );
					break;

				// Dye
				case ClientCommand.SelectDye:
					// Concatenation calls ToString on each boxed id, so ids 4 and 9 give the label
					// "4:9" whatever their numeric type. A null value contributes an empty string,
					// giving for example "4:".
					AnalyticManager.LogEvent( CATEGORY_DYE, ACTION_SELECT_DYE, data[ "dye0Id" ] + ":" + data[ "dye1Id" ] );
					break;

				// Emote
				case ClientCommand.SelectEmote:
					AnalyticManager.LogEvent( CATEGORY_EMOTE, ACTION_SELECT_EMOTE, data[ "id" ] as string );
					break;

				// Dojo
				case ClientCommand.SelectCustomisation:
					// Logs no label, so customisation choices are counted but not identified.
					AnalyticManager.LogEvent( CATEGORY_DOJO, ACTION_SELECT_CUSTOMISATION );
					break;

				// User
				case ClientCommand.CheckUserPlatformCredentials:
					// Logged under CATEGORY_APP even though it sits among the user commands, so
					// credential checks appear beside the init events.
					AnalyticManager.LogEvent( CATEGORY_APP, ACTION_CHECK_USER_PLATFORM_CREDENTIALS );
					break;

				case ClientCommand.SetUserName:
					AnalyticManager.LogEvent( CATEGORY_USER, ACTION_SET_USER_NAME );
					break;

				case ClientCommand.SetUserFBId:
					AnalyticManager.LogEvent( CATEGORY_USER, ACTION_SET_USER_FB_ID );
					break;

				case ClientCommand.SetUserSNSTokens:
					AnalyticManager.LogEvent( CATEGORY_USER, ACTION_SET_USER_SNS_TOKENS );
					break;

				case ClientCommand.GetMessages:
					AnalyticManager.LogEvent( CATEGORY_USER, ACTION_GET_MESSAGES );
					break;

				case ClientCommand.GetFeed:
					AnalyticManager.LogEvent( CATEGORY_USER, ACTION_GET_FEED );
					break;

				// Tournament
				case ClientCommand.GetTournament:
					AnalyticManager.LogEvent( CATEGORY_TOURNAMENT, ACTION_GET_TOURNAMENT );
					break;

				case ClientCommand.GetTournamentFightHost:
					AnalyticManager.LogEvent( CATEGORY_TOURNAMENT, ACTION_GET_TOURNAMENT_FIGHT_HOST );
					break;

				// Reward
				case ClientCommand.UnlockReward:
					AnalyticManager.LogEvent( CATEGORY_REWARD, ACTION_UNLOCK_REWARD );
					break;

				case ClientCommand.OpenReward:
					AnalyticManager.LogEvent( CATEGORY_REWARD, ACTION_OPEN_REWARD );
					break;

				// Shop
				case ClientCommand.GetShop:
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_GET_SHOP );
					break;

				case ClientCommand.BuyTactic:
					// Passes both a string label and an int value: the id via as string, and xp
					// unboxed, which requires xp to be stored as a boxed int.
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_BUY_TACTIC, data[ "id" ] as string, (int)data[ "xp" ] );
					break;

				case ClientCommand.BuyReward:
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_BUY_REWARD, data[ "id" ] as string );
					break;

				case ClientCommand.BuySoftCurrency:
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_BUY_SOFT_CURRENCY, data[ "id" ] as string );
					break;

				case ClientCommand.BuySoftCurrencyAmount:
					// Only an int amount is passed, with no label. data["amount"] must be a boxed
					// int for the unbox to succeed.
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_BUY_SOFT_CURRENCY_AMOUNT, (int)data[ "amount" ] );
					break;

				case ClientCommand.BuyHardCurrency:
					AnalyticManager.LogEvent( CATEGORY_SHOP, ACTION_BUY_HARD_CURRENCY, data[ "id" ] as string );
					break;

				// Leaderboard
				case ClientCommand.GetTopWorldLeaderboard:
					AnalyticManager.LogEvent( CATEGORY_LEADERBOARD, ACTION_GET_WORLD_LEADERBOARD );
					break;

				case ClientCommand.GetTopRegionLeaderboard:
					AnalyticManager.LogEvent( CATEGORY_LEADERBOARD, ACTION_GET_REGION_LEADERBOARD );
					break;

				case ClientCommand.GetTopGuildLeaderboard:
					AnalyticManager.LogEvent( CATEGORY_LEADERBOARD, ACTION_GET_GUILD_LEADERBOARD );
					break;

				case ClientCommand.GetLeagueLeaderboard:
					AnalyticManager.LogEvent( CATEGORY_LEADERBOARD, ACTION_GET_LEAGUE_LEADERBOARD );
					break;

				case ClientCommand.GetHallOfFame:
					AnalyticManager.LogEvent( CATEGORY_LEADERBOARD, ACTION_GET_HALL_OF_FAME );
					break;

				// Tutorial
				case ClientCommand.CompleteTutorialStep:
					AnalyticManager.LogEvent( CATEGORY_TUTORIAL, ACTION_TUTORIAL_COMPLETE_STEP );
					break;

				// Fight
				case ClientCommand.GetFight:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_GET_FIGHT );
					break;

				case ClientCommand.GetTournamentFight:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_GET_TOURNAMENT_FIGHT );
					break;

				// Guild
				case ClientCommand.GetUserGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_GET_USER_GUILD );
					break;

				case ClientCommand.GetGuilds:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_GET_GUILDS );
					break;

				case ClientCommand.GetGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_GET_GUILD );
					break;

				case ClientCommand.CreateGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_CREATE_GUILD );
					break;

				case ClientCommand.JoinGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_JOIN_GUILD );
					break;

				case ClientCommand.LeaveGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_LEAVE_GUILD );
					break;

				case ClientCommand.TransferGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_TRANSFER_GUILD );
					break;

				case ClientCommand.KickFromGuild:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_KICK_FROM_GUILD );
					break;

				case ClientCommand.GuildChat:
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_GUILD_CHAT );
					break;

				case ClientCommand.RequestGuildTactic:
					// The tactic requested from the guild is logged by its id key.
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_REQUEST_GUILD_TACTIC, data[ "id" ] as string );
					break;

				case ClientCommand.DonateGuildTactic:
					// Donations read the tacticId key, not id, so this payload uses a different
					// key from RequestGuildTactic above.
					AnalyticManager.LogEvent( CATEGORY_GUILDS, ACTION_DONATE_GUILD_TACTIC, data[ "tacticId" ] as string );
					break;

				// Map
				case ClientCommand.EnterMapNode:
					// The node index is read with as string, so it produces a label only when the
					// payload stores it as a string. Otherwise the label is null.
					AnalyticManager.LogEvent( CATEGORY_MAP, ACTION_ENTER_MAP_NODE, data[ "index" ] as string );
					break;

				case ClientCommand.GetMapNodeLoot:
					// Loot requests are labelled by stageId rather than the node index used by the
					// enter and complete cases.
					AnalyticManager.LogEvent( CATEGORY_MAP, ACTION_GET_MAP_NODE_LOOT, data[ "stageId" ] as string );
					break;

				case ClientCommand.CompleteMapNode:
					AnalyticManager.LogEvent( CATEGORY_MAP, ACTION_COMPLETE_MAP_NODE, data[ "index" ] as string );
					break;

				// Fight
				case ClientCommand.FightInit:
					// Only the presence of a token key matters, not its value. With one, the
					// sender is logged as a fighter; without one, as an observer. Because of
					// ContainsKey, data must be non-null here even though no value is read.
					if( data.ContainsKey( "token" ) ) {
						AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHTER_FIGHT_INIT );
					} else {
						AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_OBSERVER_FIGHT_INIT );
					}
					break;

				case ClientCommand.FightCancel:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_CANCEL );
					break;

				case ClientCommand.FightReady:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_READY );
					break;

				case ClientCommand.FightTactic:
					// The tactic used during the fight is logged by its id, read with as string
					// like the other id labels.
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_TACTIC, data[ "id" ] as string );
					break;

				case ClientCommand.FightChat:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_CHAT );
					break;

				case ClientCommand.FightEmote:
					// The emote sent mid-fight is labelled by its id. Chat messages above carry no
					// label.
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_EMOTE, data[ "id" ] as string );
					break;

				case ClientCommand.FightComplete:
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_FIGHT_COMPLETE );
					break;

				case ClientCommand.TournamentFightInit:
					// Logged under CATEGORY_FIGHT with the T_FIGHT_INIT string. This keeps it
					// separate from the fighter and observer init actions chosen in the FightInit
					// case.
					AnalyticManager.LogEvent( CATEGORY_FIGHT, ACTION_TOURNAMENT_FIGHT_INIT );
					break;
			}
		}
	}
}
