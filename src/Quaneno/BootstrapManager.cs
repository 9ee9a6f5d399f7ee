/*
 * Runs the app's start-up as a chain of asynchronous steps. Each step subscribes to a subsystem's
 * completion and error events and starts it; its success handler unsubscribes and starts the next
 * step, in this order: config, analytics, audio, static model, localisation and tactics, asset
 * bundles, DLS, effect pool, network, then social platform sign-in. A failed step raises OnError
 * with a BootstrapError, which Retry maps back to the step to restart. The chain ends by raising
 * OnComplete with an InitType chosen from the platform account and the locally stored user. After
 * that, server messages can still set up IAP, refresh the static model or clear stored ids.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Utils;
using Pellabex.Audio;
using Pellabex.Assets;
using Pellabex.Analytics;
using Pellabex.Quaneno.Net;
using Pellabex.DLS;
using Pellabex.IAP;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// All members are static, so any second Init or Retry works on the same fields and event
    /// subscriptions as the first run.
    /// </summary>
    public class BootstrapManager
    {
        /// <summary>
        /// Holds the bundles that InitAssets is waiting on. Each entry is removed when its bundle
        /// reports success, and the asset step finishes when the list is empty. InitAssets
        /// recreates the list on every call.
        /// </summary>
        private static List<SMAssetBundle> pendingInitialBundleToPrepare;
        /// <summary>
        /// Collects bundles that reported failure, for RetryPrepareAssetBundles to prepare again.
        /// It stays null until InitAssets has run, and RetryPrepareAssetBundles checks for that.
        /// </summary>
        private static List<SMAssetBundle> failedBundles;
        /// <summary>
        /// Set only by Init. ProcessComplete uses it to log how long the whole bootstrap took.
        /// </summary>
        private static float initTime;
        /// <summary>
        /// Start time of the current step. Each step resets it, and every "initialised" log prints
        /// the time elapsed since it.
        /// </summary>
        private static float lastTime;
        /// <summary>
        /// Makes sure that only the first failed bundle raises the Assets error. Later failures are
        /// only added to failedBundles until RetryPrepareAssetBundles clears this flag.
        /// </summary>
        private static bool processingAssetError = false;

        /// <summary>
        /// Set to the server's credential-check reply before OnComplete is raised, so OnComplete
        /// handlers can read the account details behind the chosen InitType.
        /// </summary>
        public static Net.CheckUserPlatformCredentialMessage CurrentCheckUserPlatformCredentialMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Ensures InitIAPManager runs on the first GameInit message only; every later GameInit is
        /// ignored.
        /// </summary>
        private static bool iAPManagerFirstInit = false;

        #region Events

        /// <summary>
        /// Raised with current and total at zero when a step starts, and with a bundle count when
        /// each asset bundle is prepared.
        /// </summary>
        public delegate void OnProgressEventHandler(BootstrapProgress progressType, int current, int total);
        public static event OnProgressEventHandler OnProgress;

        /// <summary>
        /// Raised every 0.1 seconds during the asset step, with a percentage out of 100 and the
        /// last reported byte counts.
        /// </summary>
        public delegate void OnSubProgressEventHandler(BootstrapProgress progressType, int current, int total, long lCurrent, long lTotal);
        public static event OnSubProgressEventHandler OnSubProgress;

        /// <summary>
        /// Raised once sign-in is resolved; InitType tells the handler how to reconcile the
        /// platform account with the local user.
        /// </summary>
        public delegate void OnCompleteEventHandler(InitType initType);
        public static event OnCompleteEventHandler OnComplete;

        public delegate void OnErrorEventHandler(BootstrapError error);
        public static event OnErrorEventHandler OnError;

        #endregion

        #region Init

        /// <summary>
        /// Records the start times, initialises AssetManager synchronously and then starts the
        /// config step. The remaining steps run from event callbacks, so Init returns before
        /// bootstrap has finished.
        /// </summary>
        public static void Init()
        {
            initTime = Time.realtimeSinceStartup;
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising asset manager " + Time.realtimeSinceStartup);
            AssetManager.Init();
            Debug.Log("Asset manager initialised " + (Time.realtimeSinceStartup - lastTime));

            InitConfigManager();
        }

        /// <summary>
        /// Restarts only the step that failed. Genuinity reruns the whole config step, because that
        /// is where the check happens. Any value not listed, such as ClientVersion, does nothing.
        /// </summary>
        public static void Retry(BootstrapError error)
        {
            switch (error)
            {
                case BootstrapError.Genuinity:
                case BootstrapError.Config: InitConfigManager(); break;
                case BootstrapError.StaticModel: InitStaticModelManager(); break;
                case BootstrapError.Tactics: InitTacticManager(); break;
                case BootstrapError.Assets: RetryPrepareAssetBundles(); break;
                case BootstrapError.Network: InitNetworkManager(); break;
                case BootstrapError.Platform: AuthenticateSocialPlatform(); break;
            }
        }

        #endregion

        #region Progress

        /// <summary>
        /// The number of bundles awaited, fixed when InitAssets queues them. It is the denominator
        /// for the asset progress count.
        /// </summary>
        private static int totalInitialBundleToPrepare = 0;

        /// <summary>
        /// The null check is needed because invoking an event with no subscribers throws a
        /// NullReferenceException. The default zeros mark a plain "step started" notice.
        /// </summary>
        private static void DispatchProgress(BootstrapProgress progressType, int current = 0, int total = 0)
        {
            if (OnProgress != null)
            {
                OnProgress(progressType, current, total);
            }
        }

        private static void DispatchSubProgress(BootstrapProgress progressType, int current = 0, int total = 0, long lCurrent = 0, long lTotal = 0)
        {
            if (OnSubProgress != null)
            {
                OnSubProgress(progressType, current, total, lCurrent, lTotal);
            }
        }

        #endregion

        #region Config

        /// <summary>
        /// Subscribing before ConfigManager.Init means a completion raised during that call still
        /// reaches the handlers.
        /// </summary>
        private static void InitConfigManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising config " + Time.realtimeSinceStartup);
            DispatchProgress(BootstrapProgress.Config);

            ConfigManager.OnInit += ConfigManagerOnInit;
            ConfigManager.OnError += ConfigManagerOnError;
            ConfigManager.Init();
        }

        /// <summary>
        /// Both handlers are removed first, so a later Retry that subscribes again does not leave
        /// them attached twice.
        /// </summary>
        private static void ConfigManagerOnInit()
        {
            ConfigManager.OnInit -= ConfigManagerOnInit;
            ConfigManager.OnError -= ConfigManagerOnError;

            bool checkGenuinity = ConfigManager.GetConfig<bool>("check_genuinity");

            // The genuineness check runs only when config asks for it and the platform supports
            // it; a non-genuine build stops the chain here.
            if (checkGenuinity  && Application.genuineCheckAvailable )
            {
                if ( !Application.genuine  )
                {
                    // This will trigger if the app is non-genuine
                    ProcessError(BootstrapError.Genuinity);
                    return;
                }
            }

            ClientVersionManager.SetClientVersion(Application.version);
            // The minimum version comes from config. If the client is out of date, the chain stops
            // with ClientVersion, which Retry does not handle.
            ClientVersionManager.SetMinClientVersion(ConfigManager.GetConfig<string>("min_client_version"));
            if (ClientVersionManager.IsClientOutOfDate)
            {
                ProcessError(BootstrapError.ClientVersion);
                return;
            }

            // Applies runtime settings read from config; the download retry and timeout values
            // affect the asset step that comes later.
            Application.runInBackground = ConfigManager.GetConfig<bool>("run_in_background");
            Application.targetFrameRate = ConfigManager.GetConfig<int>("target_frame_rate");
            int timeout = ConfigManager.GetConfig<int>("sleep_timeout");
            Screen.sleepTimeout = timeout;
            AssetManager.DownloadRetries = ConfigManager.GetConfig<int>("asset_manager_download_retries");
            AssetManager.DownloadTimeout = ConfigManager.GetConfig<float>("asset_manager_download_timeout");

            Debug.Log("Config initialised " + (Time.realtimeSinceStartup - lastTime));

            // Analytics is set up here, before the LogEvent on the next line can use it.
            InitAnalyticManager();
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_CONFIG");
            InitVideoManagers();
            // Audio finishes asynchronously, and AudioManagerOnInit continues the chain from
            // there.
            InitAudioManager();
        }

        /// <summary>
        /// Removes both handlers so that a Retry can subscribe again cleanly, then reports the
        /// Config error.
        /// </summary>
        private static void ConfigManagerOnError()
        {
            ConfigManager.OnInit -= ConfigManagerOnInit;
            ConfigManager.OnError -= ConfigManagerOnError;

            ProcessError(BootstrapError.Config);
        }

        #endregion

        #region Analytics

        /// <summary>
        /// Runs synchronously. It passes the admin model version, the per-platform tracking codes
        /// and the session settings from config, then starts the game-specific analytics.
        /// </summary>
        private static void InitAnalyticManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising analytics " + Time.realtimeSinceStartup);

            AnalyticManager.Init(ConfigManager.adminModel.version.ToString(), ConfigManager.GetConfig<string>("ga_ios_tracking_code"),
                ConfigManager.GetConfig<string>("ga_android_tracking_code"), ConfigManager.GetConfig<string>("ga_other_tracking_code"),
                ConfigManager.GetConfig<int>("ga_dispatch_period"), ConfigManager.GetConfig<int>("ga_sample_frequency"),
                ConfigManager.GetConfig<bool>("ga_anonymize_ip"), ConfigManager.GetConfig<bool>("ga_uncaugh_exception_reporting"),
                ConfigManager.GetConfig<bool>("ga_send_launch_event"), ConfigManager.GetConfig<int>("ga_session_timeout"));

            QuanenoAnalyticManager.Init();

            AnalyticManager.LogEvent("APP", "APP_INIT");

            Debug.Log("Analytics initialised " + (Time.realtimeSinceStartup - lastTime));
        }

        #endregion

        #region Video

        private static void InitVideoManagers()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising video " + Time.realtimeSinceStartup);

            Debug.Log("Video initialised " + (Time.realtimeSinceStartup - lastTime));
        }

        #endregion

        #region Audio

        /// <summary>
        /// No error handler is attached, and no BootstrapError maps to audio, so the chain moves on
        /// only once AudioManager raises OnInit.
        /// </summary>
        private static void InitAudioManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising audio " + Time.realtimeSinceStartup);
            AudioManager.OnInit += AudioManagerOnInit;
            AudioManager.Init();
        }

        private static void AudioManagerOnInit()
        {
            AudioManager.OnInit -= AudioManagerOnInit;

            Debug.Log("Audio initialised " + (Time.realtimeSinceStartup - lastTime));

            // Audio completion starts the static model step.
            InitStaticModelManager();
        }

        #endregion

        #region StaticModel

        /// <summary>
        /// The static model version to load comes from config.
        /// </summary>
        private static void InitStaticModelManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising static model " + Time.realtimeSinceStartup);
            DispatchProgress(BootstrapProgress.StaticModel);

            StaticModelManager.OnInit += StaticModelManagerOnInit;
            StaticModelManager.OnError += StaticModelManagerOnError;
            int version = ConfigManager.GetConfig<int>("static_model_version");
            StaticModelManager.Init(version);
        }

        /// <summary>
        /// Localisation runs synchronously before tactics starts, so its progress notice is sent
        /// before the Tactics notice.
        /// </summary>
        private static void StaticModelManagerOnInit()
        {
            StaticModelManager.OnInit -= StaticModelManagerOnInit;
            StaticModelManager.OnError -= StaticModelManagerOnError;

            Debug.Log("Static model initialised " + (Time.realtimeSinceStartup - lastTime));
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_STATIC_MODEL");

            InitLocalisationManager();
            InitTacticManager();
        }

        /// <summary>
        /// Removes both handlers and reports the StaticModel error; Retry restarts from this step.
        /// </summary>
        private static void StaticModelManagerOnError()
        {
            StaticModelManager.OnInit -= StaticModelManagerOnInit;
            StaticModelManager.OnError -= StaticModelManagerOnError;

            ProcessError(BootstrapError.StaticModel);
        }

        #endregion

        #region Localisation

        /// <summary>
        /// Runs synchronously, and the Localisation progress notice is sent only after
        /// LocalisationManager.Init returns.
        /// </summary>
        private static void InitLocalisationManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising localisation " + Time.realtimeSinceStartup);
            LocalisationManager.Init();
            DispatchProgress(BootstrapProgress.Localisation);
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_LOCALISATION");

            Debug.Log("Localisation initialised " + (Time.realtimeSinceStartup - lastTime));
        }

        #endregion

        #region Tactics

        private static void InitTacticManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising tactics " + Time.realtimeSinceStartup);
            DispatchProgress(BootstrapProgress.Tactics);

            // Same pattern as the other steps: subscribe, then start; TacticManagerOnInit moves on
            // to the assets.
            TacticManager.OnInit += TacticManagerOnInit;
            TacticManager.OnError += TacticManagerOnError;
            TacticManager.Init();
        }

        private static void TacticManagerOnInit()
        {
            TacticManager.OnInit -= TacticManagerOnInit;
            TacticManager.OnError -= TacticManagerOnError;

            Debug.Log("Tactics initialised " + (Time.realtimeSinceStartup - lastTime));
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_TACTICS");

            InitAssets();
        }

        /// <summary>
        /// Reports the Tactics error; Retry restarts at InitTacticManager and skips localisation.
        /// </summary>
        private static void TacticManagerOnError()
        {
            TacticManager.OnInit -= TacticManagerOnInit;
            TacticManager.OnError -= TacticManagerOnError;

            ProcessError(BootstrapError.Tactics);
        }

        #endregion

        #region Assets

        /// <summary>
        /// Resets both bundle lists and restarts the progress listener and poller. Stopping the
        /// poller first keeps two polling loops from running. Development bundles are skipped. Only
        /// bundles for which PrepareAssetBundle returns true are counted and awaited. With none,
        /// the step completes at once.
        /// </summary>
        private static void InitAssets()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising assets " + Time.realtimeSinceStartup);
            pendingInitialBundleToPrepare = new List<SMAssetBundle>();
            failedBundles = new List<SMAssetBundle>();
            AssetBundleManager.OnAssetBundleLoadProgress += AssetBundleManagerOnAssetBundleLoadProgress;
            StopCheckAssetBundleManagerAssetBundleLoadProgressCoroutine();
            StartCheckAssetBundleManagerAssetBundleLoadProgressCoroutine();

            Dictionary<string, SMAssetBundle> assetBundles = StaticModelManager.GetStaticModel<SMAssetBundle>();

            foreach (SMAssetBundle assetBundle in assetBundles.Values)
            {
                if (assetBundle.Development)
                    continue;

                if (AssetBundleManager.PrepareAssetBundle(assetBundle))
                {
                    pendingInitialBundleToPrepare.Add(assetBundle);
                }
            }

            totalInitialBundleToPrepare = pendingInitialBundleToPrepare.Count;

            if (pendingInitialBundleToPrepare.Count > 0)
            {
                // Subscribed only when at least one bundle is awaited; the handler removes itself
                // when the pending list empties.
                AssetBundleManager.OnAssetBundlePrepared += AssetBundleManagerOnAssetBundlePrepared;
            }
            else
            {
                OnAssetInit();
            }
        }

        /// <summary>
        /// Latest values from whichever bundle reported last; the polling coroutine reads them.
        /// </summary>
        private static int assetBundleLoadProgressPercentage = 0;
        private static long assetBundleLoadBytesReceived = 0;
        private static long assetBundleLoadTotalBytesToReceive = 0;
        /// <summary>
        /// Overwrites the cached values whatever the id, so the progress shown is the most recent
        /// report from any bundle.
        /// </summary>
        private static void AssetBundleManagerOnAssetBundleLoadProgress(string id, int progressPercentage, long bytesReceived, long totalBytesToReceive)
        {
            assetBundleLoadProgressPercentage = progressPercentage;
            assetBundleLoadBytesReceived = bytesReceived;
            assetBundleLoadTotalBytesToReceive = totalBytesToReceive;
        }

        /// <summary>
        /// Handle of the current polling instance, kept so that StopCheck can end it.
        /// </summary>
        private static Coroutine checkAssetBundleManagerAssetBundleLoadProgressCoroutine;
        /// <summary>
        /// Sends the cached values, waits 0.1 seconds, then starts a fresh copy of itself and
        /// stores the new handle, so Stop always targets the live instance. Example: after a report
        /// of 40, 800000 and 2000000, each tick sends (Assets, 40, 100, 800000, 2000000) until a
        /// new report arrives.
        /// </summary>
        private static IEnumerator CheckAssetBundleManagerAssetBundleLoadProgress()
        {
            DispatchSubProgress(BootstrapProgress.Assets, assetBundleLoadProgressPercentage, 100, assetBundleLoadBytesReceived, assetBundleLoadTotalBytesToReceive);
            yield return new WaitForSeconds(0.1f);
            checkAssetBundleManagerAssetBundleLoadProgressCoroutine = CoroutineManager.Instance.ExternalStartCoroutine(CheckAssetBundleManagerAssetBundleLoadProgress());
        }

        /// <summary>
        /// Stops the loop only if one is running, and clears the handle so a second call does
        /// nothing.
        /// </summary>
        private static void StopCheckAssetBundleManagerAssetBundleLoadProgressCoroutine()
        {
            if (checkAssetBundleManagerAssetBundleLoadProgressCoroutine != null)
            {
                CoroutineManager.Instance.ExternalStopCoroutine(checkAssetBundleManagerAssetBundleLoadProgressCoroutine);
                checkAssetBundleManagerAssetBundleLoadProgressCoroutine = null;
            }
        }

        private static void StartCheckAssetBundleManagerAssetBundleLoadProgressCoroutine()
        {
            checkAssetBundleManagerAssetBundleLoadProgressCoroutine = CoroutineManager.Instance.ExternalStartCoroutine(CheckAssetBundleManagerAssetBundleLoadProgress());
        }

        /// <summary>
        /// A failure adds the bundle to failedBundles and keeps it pending, so it is still awaited
        /// after a retry. A success reports its position before removing it. Example: with 5
        /// bundles and 5 pending, current is 5 - 5 + 1 = 1; with 1 pending, it is 5 of 5. Once the
        /// last bundle is removed, the handler unsubscribes and the step completes.
        /// </summary>
        private static void AssetBundleManagerOnAssetBundlePrepared(string id, bool success)
        {
            SMAssetBundle assetBundle = StaticModelManager.GetStaticModelObject<SMAssetBundle>(id);

            if (!success)
            {
                failedBundles.Add(assetBundle);
                if (!processingAssetError)
                {
                    processingAssetError = true;
                    ProcessError(BootstrapError.Assets);
                }
            }
            else
            {
                DispatchProgress(BootstrapProgress.Assets, totalInitialBundleToPrepare - pendingInitialBundleToPrepare.Count + 1, totalInitialBundleToPrepare);
                AnalyticManager.LogEvent("APP", "BOOTSTRAP_ASSETS", pendingInitialBundleToPrepare.Count);
                pendingInitialBundleToPrepare.Remove(assetBundle);

                if (pendingInitialBundleToPrepare.Count == 0)
                {
                    AssetBundleManager.OnAssetBundlePrepared -= AssetBundleManagerOnAssetBundlePrepared;
                    OnAssetInit();
                }
            }
        }

        /// <summary>
        /// Stops the progress listener and the poller, then builds the audio clip cache and the
        /// tactic icon cache from the now-ready bundles. DLS and the effect pool run synchronously,
        /// and the network step starts the next asynchronous wait.
        /// </summary>
        private static void OnAssetInit()
        {
            AssetBundleManager.OnAssetBundleLoadProgress -= AssetBundleManagerOnAssetBundleLoadProgress;
            StopCheckAssetBundleManagerAssetBundleLoadProgressCoroutine();

            Debug.Log("Assets initialised " + (Time.realtimeSinceStartup - lastTime));
            lastTime = Time.realtimeSinceStartup;
            Debug.Log("Initialising clip cache " + Time.realtimeSinceStartup);
            AudioManager.InitClipCache();
            Debug.Log("Clip cache initialised " + (Time.realtimeSinceStartup - lastTime));
            lastTime = Time.realtimeSinceStartup;
            Debug.Log("Initialising tactic icon cache " + Time.realtimeSinceStartup);
            TacticCardView.InitIconCache();
            Debug.Log("Clip cache initialised " + (Time.realtimeSinceStartup - lastTime));

            InitDLSManager();
            InitEffectPoolManager();
            InitNetworkManager();
        }

        /// <summary>
        /// Prepares each failed bundle again. The prepared handler is still subscribed because
        /// those bundles are still pending, so their later successes finish the step. Clearing the
        /// flag lets a new failure raise the Assets error again. If InitAssets never ran, the
        /// Assets error is reported again.
        /// </summary>
        private static void RetryPrepareAssetBundles()
        {
            if (failedBundles != null)
            {
                foreach (SMAssetBundle assetBundle in failedBundles)
                {
                    AssetBundleManager.PrepareAssetBundle(assetBundle);
                }
                failedBundles.Clear();
                processingAssetError = false;
            }
            else
            {
                ProcessError(BootstrapError.Assets);
            }
        }

        #endregion

        #region DLS

        /// <summary>
        /// DLS is initialised with Global.User, and the view aliases are registered once
        /// DLSManager.Init has returned.
        /// </summary>
        private static void InitDLSManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising DSL " + Time.realtimeSinceStartup);
            DLSManager.Init(Global.User);
            ViewUtils.RegisterDLSAliases();

            Debug.Log("DLS initialised " + (Time.realtimeSinceStartup - lastTime));
        }
        #endregion

        #region Effect Pool
        private static void InitEffectPoolManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising effect pool " + Time.realtimeSinceStartup);
            FightEffectPoolManager.Init();

            Debug.Log("Effect pool initialised " + (Time.realtimeSinceStartup - lastTime));
        }

        #endregion

        #region Network

        /// <summary>
        /// The connect and error handlers are added on every call and removed in whichever one
        /// fires. The message handlers are added only on the first call, before
        /// NetworkManager.Init, so a retry does not attach them twice. The message handler is never
        /// removed here, and the error-message handler is removed in ProcessComplete.
        /// </summary>
        private static void InitNetworkManager()
        {
            lastTime = Time.realtimeSinceStartup;

            Debug.Log("Initialising network " + Time.realtimeSinceStartup);
            DispatchProgress(BootstrapProgress.Network);
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_NETWORK");

            NetworkManager.OnGameClientConnect += NetworkManagerOnGameClientConnect;
            NetworkManager.OnGameClientError += NetworkManagerOnGameClientError;

            if (!NetworkManager.Initialised)
            {
                NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
                NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
                NetworkManager.Init();
                NetworkManager.ConnectGameClient();
            }
            else
            {
                NetworkManager.ConnectGameClient();
            }
        }

        /// <summary>
        /// Resetting lastTime here makes the "Social platform initialised" log in ProcessComplete
        /// measure from the moment of connection.
        /// </summary>
        private static void NetworkManagerOnGameClientConnect(bool isReconnection)
        {
            NetworkManager.OnGameClientConnect -= NetworkManagerOnGameClientConnect;
            NetworkManager.OnGameClientError -= NetworkManagerOnGameClientError;

            DispatchProgress(BootstrapProgress.Platform);
            AnalyticManager.LogEvent("APP", "BOOTSTRAP_PLATFORM");
            Debug.Log("Network initialised " + (Time.realtimeSinceStartup - lastTime));

            lastTime = Time.realtimeSinceStartup;

            InitSocialPlatform();
        }

        /// <summary>
        /// If a social user is already stored, authentication is skipped and bootstrap completes as
        /// Default. Otherwise authentication is tried while the stored attempt count, default 0, is
        /// below the configured limit. That count is not changed here.
        /// </summary>
        private static void InitSocialPlatform()
        {
            Debug.Log("Initialising social platform " + Time.realtimeSinceStartup);

            if (PlayerPrefManager.HasSocialUser)
            {
                OnSocialPlatformAuthenticate(false);
            }
            else
            {
                // Re-check permission regardless, if user had not already granted we will try again on game bootstrap
                if (PlayerPrefs.GetInt("platform_user:attempts", 0) < ConfigManager.GetConfig<int>("max_social_platform_auth_attemtps"))
                {
                    AuthenticateSocialPlatform();
                }
                else
                {
                    OnSocialPlatformAuthenticate(false);
                }
            }
        }

        /// <summary>
        /// Only ConnectionRefused raises the Network error. Every error removes the connect and
        /// error handlers.
        /// </summary>
        private static void NetworkManagerOnGameClientError(NetworkError error, string errorCode)
        {
            NetworkManager.OnGameClientConnect -= NetworkManagerOnGameClientConnect;
            NetworkManager.OnGameClientError -= NetworkManagerOnGameClientError;

            switch (error)
            {
                case NetworkError.ConnectionRefused: ProcessError(BootstrapError.Network); break;
            }
        }

        /// <summary>
        /// Handles server commands for the whole session, not only during bootstrap. Experiments
        /// store the groups as an analytics dimension and apply static model overrides. DLS data
        /// replaces what was there after a reset. A refresh resends the last client message when it
        /// finishes.
        /// </summary>
        private static void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.CheckUserPlatformCredentials: ProcessCheckUserPlatformCredentialMessage(data as CheckUserPlatformCredentialMessage); break;
                case ServerCommand.Experiments: {
                        ExperimentMessage experimentMessage = data as ExperimentMessage;
                        if (!string.IsNullOrEmpty(experimentMessage.groups))
                        {
                            Global.Groups = experimentMessage.groups;
                            AnalyticManager.SetCustomDimension(AnalyticManager.CustomDimensions.GROUP, "GROUP", Global.Groups);
                        }
                        if (experimentMessage.overrides != null && experimentMessage.overrides.Length > 0)
                        {
                            StaticModelManager.ProcessOverrides(experimentMessage.overrides);
                        }
                    }
                    break;
                case ServerCommand.GameInit: {
                        if (!iAPManagerFirstInit)
                        {
                            iAPManagerFirstInit = true;
                            InitIAPManager();
                        }
                    }
                    break;
                case ServerCommand.DLS: DLSManager.Reset(); DLSManager.ProcessDLSData((data as DLSMessage).data); break;
                case ServerCommand.RefreshStaticModel:
                    Debug.Log("Refreshing static model, previous version was " + StaticModelManager.Version);
                    StaticModelManager.OnRefresh += StaticModelManagerOnRefresh;
                    StaticModelManager.OnRefreshError += StaticModelManagerOnRefreshError;
                    StaticModelManager.Refresh((data as RefreshStaticModelMessage).version);
                    break;
                case ServerCommand.RestorePurchases:
                    IAPManager.Instance.RestorePurchases();
                    break;
                case ServerCommand.ClearUser: {
                  ClearUserMessage clearMessage = data as ClearUserMessage;
                  // The stored ids are cleared only when the message code equals this fixed value;
                  // any other code leaves them in place.
                  if (clearMessage.code == "a83fc890-c818-11e6-9d9d-cec0c932ce01")
                  {
                    PlayerPrefManager.ClearUserId();
                    PlayerPrefManager.ClearUserUid();
                    PlayerPrefManager.ClearPlatformUserId();
                    PlayerPrefManager.ClearPlatformUserName();
                  }

                break;
                }
            }
        }

        /// <summary>
        /// Once the refresh has finished, the last client message is sent again.
        /// </summary>
        private static void StaticModelManagerOnRefresh()
        {
            StaticModelManager.OnRefresh -= StaticModelManagerOnRefresh;
            StaticModelManager.OnRefreshError -= StaticModelManagerOnRefreshError;

            Debug.Log("Static model refreshed, new version is " + StaticModelManager.Version);

            NetworkManager.SendLastClientMessage();
        }

        /// <summary>
        /// The last client message is sent again on failure too, so that request goes out whether
        /// or not the refresh worked.
        /// </summary>
        private static void StaticModelManagerOnRefreshError()
        {
            StaticModelManager.OnRefresh -= StaticModelManagerOnRefresh;
            StaticModelManager.OnRefreshError -= StaticModelManagerOnRefreshError;

            NetworkManager.SendLastClientMessage();
        }

        /// <summary>
        /// Only a failed credential check turns into a bootstrap error; Retry then runs
        /// authentication again.
        /// </summary>
        private static void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.CheckUserPlatformCredentials: ProcessError(BootstrapError.Platform); break;
            }
        }

        /// <summary>
        /// The callback receives the platform's success flag.
        /// </summary>
        private static void AuthenticateSocialPlatform()
        {
            PlatformUtils.Authenticate(OnSocialPlatformAuthenticate);
        }

        /// <summary>
        /// Completes as Default unless the user is authenticated and has a non-empty id and name.
        /// Then, if that id matches the stored platform id, it also completes as Default. Otherwise
        /// it asks the server and waits for ProcessCheckUserPlatformCredentialMessage. Example:
        /// stored id A with platform id B leads to the server check.
        /// </summary>
        private static void OnSocialPlatformAuthenticate(bool success)
        {
            if (success)
            {
                ILocalUser localUser = Social.Active.localUser;
                if (localUser.authenticated)
                {
                    string id = PlatformUtils.GetSocialUserId();
                    string name = PlatformUtils.GetSocialUserName();

                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
                    {
                        if (PlayerPrefManager.HasSocialUser && id == PlayerPrefManager.PlatformUserId)
                        {
                            // The platform id present is already in the device, no need to verify with websrv
                            ProcessComplete(InitType.Default);
                        }
                        else
                        {
                            // We need to check with the websrv against the id if this Device is the account present
                            NetworkManager.SendCheckUserPlatformCredentialMessage(id, name);
                        }
                    }
                    else
                    {
                        ProcessComplete(InitType.Default);
                    }
                }
                else
                {
                    ProcessComplete(InitType.Default);
                }
            }
            else
            {
                ProcessComplete(InitType.Default);
            }
        }

        /// <summary>
        /// Maps the server reply and the local user to an InitType. If the server has a user: the
        /// same local id gives Default, a different local id gives
        /// ResolvePlatformCredentialConflict, and no local user gives InitWithPlatformCredentials.
        /// If the server has no user, the result is AddPlatformCredentials either way.
        /// </summary>
        private static void ProcessCheckUserPlatformCredentialMessage(CheckUserPlatformCredentialMessage message)
        {
            CurrentCheckUserPlatformCredentialMessage = message;
            if (message.hasUser)
            {
                if (PlayerPrefManager.HasUser)
                {
                    if (message.id == PlayerPrefManager.UserId)
                    {
                        Debug.LogWarning("BootstrapManager.ProcessCheckUserPlatformCredentialMessage flow error");
                        ProcessComplete(InitType.Default);
                    }
                    else
                    {
                        // The Platform Credential account don't match the Device Local Account.
                        ProcessComplete(InitType.ResolvePlatformCredentialConflict);
                    }
                }
                else
                {
                    // Make the Device Local User the Platform Credential account
                    ProcessComplete(InitType.InitWithPlatformCredentials);
                }
            }
            else
            {
                if (PlayerPrefManager.HasUser)
                {
                    // Send the platform credentials to the Device Local Account to be saved on the server
                    ProcessComplete(InitType.AddPlatformCredentials);
                }
                else
                {
                    ProcessComplete(InitType.AddPlatformCredentials);
                }
            }
        }

        #endregion

        #region IAP

        /// <summary>
        /// Builds the purchasing configuration from the standard module; bootstrap does not wait
        /// for the IAP result.
        /// </summary>
        private static void InitIAPManager()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            IAPManager.OnInit += IAPManagerOnInit;
            IAPManager.Instance.Init(builder);
        }

        /// <summary>
        /// Only removes itself, so a later Init does not call it twice.
        /// </summary>
        private static void IAPManagerOnInit(bool success)
        {
            IAPManager.OnInit -= IAPManagerOnInit;
        }

        #endregion

        #region Complete

        /// <summary>
        /// Removes the error-message handler, so later credential errors no longer raise bootstrap
        /// errors. BOOTSTRAP_COMPLETE reaches DLS only when OnComplete has a subscriber.
        /// </summary>
        private static void ProcessComplete(InitType initType)
        {
            Debug.Log("Social platform initialised " + (Time.realtimeSinceStartup - lastTime));
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
            Debug.Log("Bootstrap complete " + (Time.realtimeSinceStartup - initTime));

            if (OnComplete != null)
            {
                OnComplete(initType);
                DLSManager.DispatchEvent("BOOTSTRAP_COMPLETE", null);
            }
        }

        #endregion

        #region Error

        /// <summary>
        /// Every error is first logged to analytics as "BTSTRP" followed by the enum name, then
        /// raised to listeners, if any.
        /// </summary>
        private static void ProcessError(BootstrapError error)
        {
            AnalyticManager.LogException(string.Format("BTSTRP {0}", error.ToString()), true);

            if (OnError != null)
            {
                OnError(error);
            }
        }

        #endregion
    }
}
