/*
 * Configures the dependency-injection container for the main game scene in a fixed order. It binds
 * the four view-layer containers and the canvas raycaster found in the loaded scene, then command
 * types to their handlers and signal and trigger pairs. Next come prefab-backed view factories, a
 * table from each view type to a controller and view factory, and a table from popup data types to
 * popup factories. Shared models and services come last. Scene lookups by tag, name and type run
 * during installation, so the objects they search for must already be in the scene.
 */
using Pellabex.Commands;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Interactables;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno.Installers
{
    public class MainInstaller : MonoInstaller
    {
        /// <summary>
        /// Order matters in part. The two map steps call Container.Instantiate, which builds and
        /// injects those objects at once, so anything they inject must already be bound by an
        /// earlier step. ToSingle bindings made later are created lazily, on first request.
        /// </summary>
        public override void InstallBindings()
        {
            ViewLayerBindings();
            CommandBindings();
            SignalBindings();
            GameObjectFactoryBindings();
            ViewControllerMappings();
            PopupMappings();

            PreLoginCompleteModelBindings();
        }

        /// <summary>
        /// Every signal is registered together with its nested Trigger type. In this Zenject signal
        /// style, listeners inject the signal to subscribe and senders inject the Trigger to fire
        /// it, so dropping either line leaves that side unable to be injected.
        /// </summary>
        void SignalBindings()
        {
            Container.BindSignal<BackgroundClickSignal>();
            Container.BindTrigger<BackgroundClickSignal.Trigger>();

            Container.BindSignal<UseTacticSignal>();
            Container.BindTrigger<UseTacticSignal.Trigger>();

            Container.BindSignal<SwitchDeckSignal>();
            Container.BindTrigger<SwitchDeckSignal.Trigger>();

            Container.BindSignal<RefreshViewSignal>();
            Container.BindTrigger<RefreshViewSignal.Trigger>();

            Container.BindSignal<RefreshCurrencySignal>();
            Container.BindTrigger<RefreshCurrencySignal.Trigger>();

            Container.BindSignal<TournamentSelectedSignal>();
            Container.BindTrigger<TournamentSelectedSignal.Trigger>();

            // CutsceneStart and CutsceneEnd lack the Signal suffix but follow the same pair
            // pattern.
            Container.BindSignal<CutsceneStart>();
            Container.BindTrigger<CutsceneStart.Trigger>();

            Container.BindSignal<CutsceneEnd>();
            Container.BindTrigger<CutsceneEnd.Trigger>();

            Container.BindSignal<ShopSnapSignal>();
            Container.BindTrigger<ShopSnapSignal.Trigger>();

            Container.BindSignal<BuyShopItemSignal>();
            Container.BindTrigger<BuyShopItemSignal.Trigger>();

            Container.BindSignal<BuyTacticSuccessSignal>();
            Container.BindTrigger<BuyTacticSuccessSignal.Trigger>();

            Container.BindSignal<BuyGoldAmountSignal>();
            Container.BindTrigger<BuyGoldAmountSignal.Trigger>();

            Container.BindSignal<UpdateSoftCurrencyDisplaySignal>();
            Container.BindTrigger<UpdateSoftCurrencyDisplaySignal.Trigger>();

            Container.BindSignal<UpdateHardCurrencyDisplaySignal>();
            Container.BindTrigger<UpdateHardCurrencyDisplaySignal.Trigger>();

            Container.BindSignal<UpdateXPDisplaySignal>();
            Container.BindTrigger<UpdateXPDisplaySignal.Trigger>();

            Container.BindSignal<SetPurchaseSourcePositionSignal>();
            Container.BindTrigger<SetPurchaseSourcePositionSignal.Trigger>();

            Container.BindSignal<ChangeUserBarInfoSignal>();
            Container.BindTrigger<ChangeUserBarInfoSignal.Trigger>();

            Container.BindSignal<MenuSetupCompleteSignal>();
            Container.BindTrigger<MenuSetupCompleteSignal.Trigger>();

            Container.BindSignal<ViewChangedSignal>();
            Container.BindTrigger<ViewChangedSignal.Trigger>();
            
            Container.BindSignal<MainViewChangedSignal>();
            Container.BindTrigger<MainViewChangedSignal.Trigger>();

            Container.BindSignal<CapsuleOpenSuccessSignal>();
            Container.BindTrigger<CapsuleOpenSuccessSignal.Trigger>();

            Container.BindSignal<CapsuleOpenFailSignal>();
            Container.BindTrigger<CapsuleOpenFailSignal.Trigger>();

            Container.BindSignal<UpgradeEquipmentSignal>();
            Container.BindTrigger<UpgradeEquipmentSignal.Trigger>();

            Container.BindSignal<EquipItemSignal>();
            Container.BindTrigger<EquipItemSignal.Trigger>();

            Container.BindSignal<OpenRankViewSignal>();
            Container.BindTrigger<OpenRankViewSignal.Trigger>();

            Container.BindSignal<RefreshRoostersSignal>();
            Container.BindTrigger<RefreshRoostersSignal.Trigger>();
        }

        /// <summary>
        /// Registers shared services and models. ToSingle makes the container create one instance
        /// on first request and hand that same object to every later requester. ToInstance binds an
        /// object that already exists.
        /// </summary>
        void PreLoginCompleteModelBindings()
        {
            // ViewLauncher can be requested through each interface it implements as well as
            // through its concrete class.
            Container.BindAllInterfacesToSingle<ViewLauncher>();
            Container.Bind<ViewLauncher>().ToSingle();

            // FindObjectOfType runs once, here, so the bound controller is whichever active
            // CameraController exists at install time; one created afterwards is not picked up.
            Container.Bind<CameraController>()
                .ToInstance(FindObjectOfType<CameraController>());

            Container.Bind<FightController.Factory>().ToSingle();

            Container.Bind<ViewRegistry>()
                .ToSingle();

            // Binds the object ArenaManager.Instance holds at install time; if that static later
            // points elsewhere, classes already injected keep the old object.
            Container.Bind<ArenaManager>()
                .ToInstance(ArenaManager.Instance);

            Container.Bind<ShopItemsModel>()
                .ToSingle();

            Container.Bind<NetworkCommandQueue>()
                .ToSingle();

            // These working models are singletons, so every class that injects one shares the same
            // object; the two selection network commands take snapshot types of them.
            Container.Bind<ClassTacticsWorkingModel>()
                .ToSingle();

            Container.Bind<CustomiseWorkingModel>()
                .ToSingle();

            // Naming NewsFeedModel as the concrete type gives the same result as the plain
            // ToSingle calls above, since it matches the bound type.
            Container.Bind<NewsFeedModel>()
                .ToSingle<NewsFeedModel>();
        }

        /// <summary>
        /// Binds four IViewContainer objects told apart by identifier strings, which must match the
        /// identifiers used at injection points. FindGameObjectWithTag returns null when no active
        /// object has the tag, and the GetComponent call on that null then throws during
        /// installation.
        /// </summary>
        void ViewLayerBindings()
        {
            // The container bound as UpperLayer comes from the object tagged MainLayer; for the
            // other three layers the identifier and the tag are the same string.
            Container.Bind<IViewContainer>("UpperLayer").ToInstance(GameObject.FindGameObjectWithTag("MainLayer").GetComponent<IViewContainer>());
            Container.Bind<IViewContainer>("PopupLayer").ToInstance(GameObject.FindGameObjectWithTag("PopupLayer").GetComponent<IViewContainer>());
            Container.Bind<IViewContainer>("TopLayer").ToInstance(GameObject.FindGameObjectWithTag("TopLayer").GetComponent<IViewContainer>());
            Container.Bind<IViewContainer>("TutorialLayer").ToInstance(GameObject.FindGameObjectWithTag("TutorialLayer").GetComponent<IViewContainer>());

            // Found by object name rather than tag, so this binding depends on an object named
            // exactly Canvas.
            Container.Bind<GraphicRaycaster>().ToInstance(GameObject.Find("Canvas").GetComponent<GraphicRaycaster>());

            // Hands the tutorial layer's transform to ViewUtils outside the container, searching
            // for the tag a second time instead of reusing the binding above.
            ViewUtils.SetViewLayer(GameObject.FindGameObjectWithTag("TutorialLayer").transform);
        }

        /// <summary>
        /// Maps each command type to the handler that runs it. The type arguments after the command
        /// fix what it is executed with; for example, ChangeViewCommand carries a ViewType, an
        /// object payload and a bool. HandleWithSingle reuses one handler instance for every
        /// execution, while HandleWithTransient creates a new handler each time the command runs.
        /// </summary>
        private void CommandBindings()
        {
            Container.BindCommand<ChangeViewCommand, ViewType, object, bool>().HandleWithSingle<ChangeViewCommandHandler>();

            // The six fight launch commands are async and all take a FightControllerConfig; they
            // differ only in command and handler type.
            Container.BindAsyncCommand<LaunchTrainingFightCommand, FightControllerConfig>().HandleWithSingle<LaunchTrainingFightCommandHandler>();
            Container.BindAsyncCommand<LaunchMapOneVsOneFightCommand, FightControllerConfig>().HandleWithSingle<LaunchMapOneVsOneFightCommandHandler>();
            Container.BindAsyncCommand<LaunchMapScrollerFightCommand, FightControllerConfig>().HandleWithSingle<LaunchMapScrollerFightCommandHandler>();
            Container.BindAsyncCommand<LaunchNetworkFightCommand, FightControllerConfig>().HandleWithSingle<LaunchNetworkFightCommandHandler>();
            Container.BindAsyncCommand<LaunchTutorialFightCommand, FightControllerConfig>().HandleWithSingle<LaunchTutorialFightCommandHandler>();
            Container.BindAsyncCommand<LaunchPlaybackFightCommand, FightControllerConfig>().HandleWithSingle<LaunchPlaybackFightCommandHandler>();

            // The reconnect lobby command takes the same config type but is bound with the
            // synchronous BindCommand.
            Container.BindCommand<ChangeToReconnectLobbyCommand, FightControllerConfig>().HandleWithSingle<ChangeToReconnectLobbyCommandHandler>();

            Container.BindNetworkCommand<UpgradeTacticNetworkCommand, string>().HandleWithSingle<UpgradeTacticNetworkCommandHandler>();
            // Unlocking a reward takes only an int, while opening one takes a whole CapsuleData.
            // The popup table below maps that same type to the capsule opening view.
            Container.BindNetworkCommand<UnlockRewardNetworkCommand, int>().HandleWithSingle<UnlockRewardNetworkCommandHandler>();
            Container.BindNetworkCommand<OpenRewardNetworkCommand, CapsuleData>().HandleWithSingle<OpenRewardNetworkCommandHandler>();
            Container.BindNetworkCommand<LoadShopItemsNetworkCommand>().HandleWithSingle<LoadShopItemsNetworkCommandHandler>();

            // These two take snapshots of the working models bound later and use transient
            // handlers, so no handler state carries over from one selection to the next.
            Container.BindNetworkCommand<SelectClassTacticsNetworkCommand, ClassTacticsWorkingModelSnapshot>().HandleWithTransient<SelectClassTacticsNetworkCommandHandler>();
            Container.BindNetworkCommand<SelectCustomisationNetworkCommand, CustomiseWorkingModelSnapshot>().HandleWithTransient<SelectCustomisationNetworkCommandHandler>();
            Container.BindNetworkCommand<GetNewsFeedNetworkCommand>().HandleWithSingle<GetNewsFeedNetworkCommandHandler>();
            Container.BindNetworkCommand<GetMessagesNetworkCommand>().HandleWithSingle<GetMessagesNetworkCommandHandler>();

            Container.BindAsyncCommand<ChangeToTournamentLobbyCommand, TournamentFightData>().HandleWithSingle<ChangeToTournamentLobbyCommandHandler>();

            // Takes a ViewType and an object payload like ChangeViewCommand, without the bool, but
            // is bound as async.
            Container.BindAsyncCommand<ChangeToMenuCommand, ViewType, object>().HandleWithSingle<ChangeToMenuCommandHandler>();

            Container.BindAsyncCommand<CheckNetworkSyncThenLaunchCommand>().HandleWithSingle<CheckNetworkSyncThenLaunchCommandHandler>();
        }

        /// <summary>
        /// Builds one PopupFactory that pairs each popup data type with the factory for its view.
        /// Each Map call returns the factory so the calls chain, and the finished object is bound
        /// as an existing instance shared by every requester.
        /// </summary>
        void PopupMappings()
        {
            // CapsuleData is the only data type in this chain that is not nested inside its view
            // class.
            var popupFactory = Container.Instantiate<PopupFactory>()
                                        .Map<ErrorPopupView.Data, ErrorPopupView.Factory>()
                                        .Map<CapsuleData, CapsuleOpeningView.Factory>()
                                        .Map<OutOfCurrencyPopupView.Data, OutOfCurrencyPopupView.Factory>()
                                        .Map<NotEnoughGoldPopupView.Data, NotEnoughGoldPopupView.Factory>()
                                        .Map<BuyShopItemPopupView.Data, BuyShopItemPopupView.Factory>()
                                        .Map<BuyTacticItemPopupView.Data, BuyTacticItemPopupView.Factory>()
                                        .Map<MaintenancePopupView.Data, MaintenancePopupView.Factory>()
                                        .Map<TournamentUpdatePopupView.Data, TournamentUpdatePopupView.Factory>()
                                        .Map<SwitchDeckPopupView.Data, SwitchDeckPopupView.Factory>()
                                        .Map<UserInboxPopupView.Data, UserInboxPopupView.Factory>()
                                        .Map<UserInfoCardView.Data, UserInfoCardView.Factory>();

            Container.Bind<PopupFactory>().ToInstance(popupFactory);
        }

        /// <summary>
        /// Builds the table pairing each ViewType with a controller type and, for all but two
        /// entries, the view factory that creates its prefab; TacticSelection and CapsuleListView
        /// map a controller alone. Each of the 33 ViewType values listed appears once, and they
        /// come from the same enum that ChangeViewCommand and ChangeToMenuCommand take.
        /// </summary>
        void ViewControllerMappings()
        {
            var controllerMap =
                Container.Instantiate<ControllerMap>()
                    .Map<MainMenuController, MainMenuView.Factory>(ViewType.MainMenu)
                    .Map<DojoController, DojoView.Factory>(ViewType.DojoPanel)
                    .Map<ShopController, ShopView.Factory>(ViewType.ShopPanel)
                    .Map<TacticInfoController, TacticInfoView.Factory>(ViewType.TacticInfo)
                    .Map<DeckController>(ViewType.TacticSelection)
                    .Map<CapsuleListController>(ViewType.CapsuleListView)
                    .Map<CapsuleUnlockController, CapsuleUnlockView.Factory>(ViewType.CapsuleUnlockView)
                    .Map<FreeCrateController, FreeCrateView.Factory>(ViewType.FreeCrateView)
                    .Map<VictoryCapsuleController, VictoryCapsuleView.Factory>(ViewType.VictoryCapsuleView)
                    .Map<UserLevelInfoController, UserLevelInfoView.Factory>(ViewType.UserLevelInfo)
                    .Map<LeaderboardController, LeaderboardView.Factory>(ViewType.LeaderboardPanel)
                    .Map<FightResultController, FightResultView.Factory>(ViewType.FightResults)
                    .Map<MatchmakingController, MatchmakingView.Factory>(ViewType.Matchmaking)
                    .Map<CustomiseController, CustomiseView.Factory>(ViewType.Customise)
                    .Map<TournamentController, TournamentView.Factory>(ViewType.TournamentView)
                    .Map<MapController, MapView.Factory>(ViewType.MapView)
                    .Map<UserLevelUpController, UserLevelUpView.Factory>(ViewType.UserLevelUpView)
                    .Map<TournamentLobbyController, TournamentLobbyView.Factory>(ViewType.TournamentLobby)
                    .Map<ReconnectLobbyController, ReconnectLobbyView.Factory>(ViewType.ReconnectLobby)
                    .Map<CustomiseEmoteController, CustomiseEmoteView.Factory>(ViewType.CustomiseEmote)
                    .Map<CustomiseDyeController, CustomiseDyeView.Factory>(ViewType.CustomiseDye)
                    .Map<SettingsController, SettingsView.Factory>(ViewType.Settings)
                    .Map<MenuButtonsController, MenuButtonsView.Factory>(ViewType.MenuButtons)
                    .Map<UserBarController, UserBarView.Factory>(ViewType.UserBar)
                    .Map<CustomiseEquipmentController, CustomiseEquipmentView.Factory>(ViewType.CustomiseEquipment)
                    .Map<GuildPanelController, GuildPanelView.Factory>(ViewType.Guild)
                    .Map<NewsFeedController, NewsFeedView.Factory>(ViewType.NewsFeed)
                    .Map<MoveUpgradeController, MoveUpgradeView.Factory>(ViewType.MoveUpgradeView)
                    .Map<EquipmentInfoController, EquipmentInfoView.Factory>(ViewType.EquipmentInfoView)
                    .Map<EquipmentUpgradeController, EquipmentUpgradeView.Factory>(ViewType.EquipmentUpgradeView)
                    .Map<SwitchLanguageController, SwitchLanguageView.Factory>(ViewType.SwitchLanguage)
                    .Map<FighterUnlockController, FighterUnlockView.Factory>(ViewType.FighterUnlockView)
                    .Map<RankInfoController, RankInfoView.Factory>(ViewType.RankInfo)
                ;

            Container.Bind<ControllerMap>().ToInstance(controllerMap);
        }

        /// <summary>
        /// Binds each view's Factory type to a prefab loaded with Resources.Load. That call looks
        /// the path up under a Resources folder, without a file extension, and returns null when
        /// nothing is there. Every load happens here at install time, not when a view is first
        /// shown.
        /// </summary>
        void GameObjectFactoryBindings()
        {
            // Most prefabs sit under Prefabs/Meta. The menu-game, fight, matchmaking, tournament,
            // map and lobby views sit directly under Prefabs, and the guild and news feed prefabs
            // have their own folders.
            Container.BindGameObjectFactory<MainMenuView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/MainMenuPanel"));

            Container.BindGameObjectFactory<DojoView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/DojoPanel"));

            Container.BindGameObjectFactory<ShopView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/ShopPanel"));

            Container.BindGameObjectFactory<TacticInfoView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/TacticInfoView"));

            Container.BindGameObjectFactory<EquipmentInfoView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/EquipmentInfoView"));

            Container.BindGameObjectFactory<MoveUpgradeView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/MoveUpgradeView"));

            Container.BindGameObjectFactory<EquipmentUpgradeView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/EquipmentUpgradeView"));

            Container.BindGameObjectFactory<ErrorPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/ErrorPopupView"));

            // CapsuleView, like MenuGameView, FightUIView, FightGameView, TournamentLobbyGameView
            // and NewsItemViewSmall, gets a factory here but is in neither the controller table
            // nor the popup table.
            Container.BindGameObjectFactory<CapsuleView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CapsuleView"));

            Container.BindGameObjectFactory<VictoryCapsuleView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/VictoryCapsuleView"));

            Container.BindGameObjectFactory<UserLevelInfoView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/UserLevelInfoView"));

            Container.BindGameObjectFactory<CapsuleUnlockView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CapsuleUnlockView"));

            Container.BindGameObjectFactory<CapsuleOpeningView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CapsuleOpeningView"));

            Container.BindGameObjectFactory<OutOfCurrencyPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/OutOfCurrencyPopupView"));

            Container.BindGameObjectFactory<LeaderboardView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/LeaderboardPanel"));

            Container.BindGameObjectFactory<UserLevelUpView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/UserLevelUpView"));

            Container.BindGameObjectFactory<MenuGameView.Factory>(
                Resources.Load<GameObject>("Prefabs/MenuGameView"));

            // The path spells FightUiView while the type is FightUIView; the path names the asset,
            // not the class.
            Container.BindGameObjectFactory<FightUIView.Factory>(
                Resources.Load<GameObject>("Prefabs/FightUiView"));

            Container.BindGameObjectFactory<FightGameView.Factory>(
                Resources.Load<GameObject>("Prefabs/FightGameView"));

            Container.BindGameObjectFactory<FightResultView.Factory>(
                Resources.Load<GameObject>("Prefabs/FightResultView"));

            Container.BindGameObjectFactory<MatchmakingView.Factory>(
                Resources.Load<GameObject>("Prefabs/MatchmakingView"));

            Container.BindGameObjectFactory<CustomiseView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CustomiseView"));

            Container.BindGameObjectFactory<TournamentView.Factory>(
                Resources.Load<GameObject>("Prefabs/TournamentView"));

            Container.BindGameObjectFactory<MapView.Factory>(
                Resources.Load<GameObject>("Prefabs/MapView"));

            Container.BindGameObjectFactory<TournamentLobbyView.Factory>(
                Resources.Load<GameObject>("Prefabs/TournamentLobbyUiView"));

            Container.BindGameObjectFactory<TournamentLobbyGameView.Factory>(
                Resources.Load<GameObject>("Prefabs/TournamentLobbyGameView"));

            Container.BindGameObjectFactory<ReconnectLobbyView.Factory>(
                Resources.Load<GameObject>("Prefabs/ReconnectLobbyView"));

            Container.BindGameObjectFactory<CustomiseEmoteView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CustomiseEmoteView"));

            Container.BindGameObjectFactory<CustomiseDyeView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/CustomiseDyeView"));

            Container.BindGameObjectFactory<SettingsView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/SettingsView"));

            Container.BindGameObjectFactory<NotEnoughGoldPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/NotEnoughGoldPopupView"));

            Container.BindGameObjectFactory<BuyShopItemPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/BuyShopItemPopupView"));

            Container.BindGameObjectFactory<BuyTacticItemPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/BuyTacticItemPopupView"));

            Container.BindGameObjectFactory<SwitchDeckPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/SwitchDeckPopupView"));

            Container.BindGameObjectFactory<MenuButtonsView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/MenuButtonsView"));

            Container.BindGameObjectFactory<UserBarView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/UserBarView"));

            Container.BindGameObjectFactory<MaintenancePopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/MaintenancePopupView"));

            Container.BindGameObjectFactory<TournamentUpdatePopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/TournamentUpdatePopupView"));

            Container.BindGameObjectFactory<UserInfoCardView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/UserInfoCardView"));

            // Prefab names need not match view types: GuildPanelView loads GuildPanel, just as
            // MainMenuView loads MainMenuPanel.
            Container.BindGameObjectFactory<GuildPanelView.Factory>(
                Resources.Load<GameObject>("Prefabs/Guilds/GuildPanel"));

            Container.BindGameObjectFactory<UserInboxPopupView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/UserInboxPopupView"));

            Container.BindGameObjectFactory<NewsFeedView.Factory>(
                Resources.Load<GameObject>("Prefabs/NewsFeed/NewsFeedView"));

            // NewsItemViewSmall loads NewsItemSmall from the same folder as the news feed view.
            Container.BindGameObjectFactory<NewsItemViewSmall.Factory>(
                Resources.Load<GameObject>("Prefabs/NewsFeed/NewsItemSmall"));

            Container.BindGameObjectFactory<SwitchLanguageView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/SwitchLanguageView"));

            Container.BindGameObjectFactory<FighterUnlockView.Factory>(
                Resources.Load<GameObject>("Prefabs/Meta/FighterUnlockView"));
        }
    }
}
