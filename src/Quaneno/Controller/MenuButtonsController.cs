/*
 * Drives the main menu's navigation bar. It builds the menu panels and the user bar into its view,
 * turns button presses into view changes, and exposes the bar's visibility, enable and pulse
 * switches as named DLSManager actions. Initialise creates the panels once. Activate subscribes to
 * the view's button events and to the view-changed and rooster-refresh signals, and registers the
 * actions; Deactivate undoes each of those. Every path to a new menu goes through ChangeMenu,
 * which fires the user-bar and main-view-changed triggers before running ChangeViewCommand.
 * ChangeMenu and OnViewChangedEvent share the activeView field, which is what suppresses repeat
 * requests for the view already showing.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Audio;
using Pellabex.DLS;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using Zenject;
using UnityEngine;
using Pellabex.Assets;

namespace Pellabex.Quaneno.Controller
{
    public class MenuButtonsController : ControllerBase<MenuButtonsView>
    {
        /// <summary>
        /// Zenject fills each [Inject] field before the controller is used. The factories build the
        /// panels added in Initialise, and the signals and triggers carry view changes and user-bar
        /// updates.
        /// </summary>
        [Inject]
        private ChangeViewCommand changeViewCommand;
        [Inject]
        private ShopView.Factory shopFactory;
        [Inject]
        private CustomiseView.Factory customiseViewFactory;
        [Inject]
        private GuildPanelView.Factory guildPanelFactory;
        [Inject]
        private DojoView.Factory dojoViewFactory;
        [Inject]
        private MainMenuView.Factory mainMenuFactory;
        [Inject]
        private UserBarView.Factory userBarFactory;
        [Inject]
        private MapView.Factory mapViewFactory;
        [Inject]
        private ChangeUserBarInfoSignal.Trigger changeUserBarInfo;
        [Inject]
        private ViewChangedSignal viewChangedSignal;
        [Inject]
        private MainViewChangedSignal.Trigger mainViewChangedTrigger;
        [Inject]
        private ViewLauncher viewLauncher;
        [Inject]
        private RefreshRoostersSignal refreshRoostersSignal;

        /// <summary>
        /// The last view this controller switched to, or was told about by the view-changed signal.
        /// ChangeMenu compares against it to ignore a request for the view already active, and
        /// passes it to the main-view-changed trigger as the old view.
        /// </summary>
        private ViewType activeView;

        /// <summary>
        /// These two are kept after Initialise because the visibility helpers, ChangeMenu and the
        /// DLS actions call into them directly.
        /// </summary>
        private MainMenuView mainMenuView;
        private UserBarView userBarView;

        /// <summary>
        /// Every panel is created by its factory and added before view.Initialise runs, and the
        /// main menu and user bar are stored for later calls. Rooster badges are synced at the end,
        /// so they match stored state as soon as the view is ready.
        /// </summary>
        public override void Initialise()
        {
            view.AddPanel(guildPanelFactory.Create());
            view.AddPanel(shopFactory.Create());
            view.AddPanel(customiseViewFactory.Create());
            view.AddPanel(dojoViewFactory.Create());
            view.AddPanel(mapViewFactory.Create());

            mainMenuView = mainMenuFactory.Create();
            userBarView = userBarFactory.Create();

            view.AddPanel(mainMenuView);
            view.AddUserInfo(userBarView);

            view.Initialise();

            CheckForRoosters();
        }

        /// <summary>
        /// Shows or hides a rooster badge for every RoosterMenuType value, reading PlayerPrefs
        /// under the value's name. PlayerPrefs.GetInt yields 0 for a missing key, so a type never
        /// stored is removed. A stored 1 or more adds the badge, while 0 or a negative value
        /// removes it. This also runs each time the refresh-roosters signal fires while the
        /// controller is active.
        /// </summary>
        private void CheckForRoosters()
        {
            IEnumerable<RoosterMenuType> types = ((RoosterMenuType[])System.Enum.GetValues(typeof(RoosterMenuType))).Cast<RoosterMenuType>();

            foreach (var type in types)
            {
                bool hasRooster = PlayerPrefs.GetInt(type.ToString()) >= 1;

                if (hasRooster)
                {
                    view.AddRooster(type);
                }
                else
                {
                    view.RemoveRooster(type);
                }
            }
        }

        /// <summary>
        /// This and the private helpers below forward one bool to the main menu or user bar view,
        /// so they can be registered as DLS actions.
        /// </summary>
        private void SetFreeRewardVisibility(bool visible)
        {
            mainMenuView.SetFreeRewardVisibility(visible);
        }

        private void SetRewardsVisibility(bool visible)
        {
            mainMenuView.SetRewardsVisibility(visible);
        }

        private void SetVictoryRewardVisibility(bool visible)
        {
            mainMenuView.SetVictoryRewardVisibility(visible);
        }

        private void SetUserInfoVisibility(bool visible)
        {
            userBarView.SetUserInfoVisibility(visible);
        }

        private void SetCurrencyBarsVisibility(bool visible)
        {
            userBarView.SetCurrencyBarsVisibility(visible);
        }

        private void SetSettingsButtonVisibility(bool visible)
        {
            userBarView.SetSettingsButtonVisibility(visible);
        }

        private void EnableLeaderboardButton(bool isEnabled)
        {
            userBarView.EnableLeaderboardButton(isEnabled);
        }

        /// <summary>
        /// Each subscription made here is undone in Deactivate, so a controller that is activated
        /// and deactivated in turn holds no handlers while inactive.
        /// </summary>
        public override void Activate(object passthroughData, bool force)
        {
            viewChangedSignal.Event += OnViewChangedEvent;

            view.DojoSelected += OnDojoSelected;
            view.ShopSelected += OnShopSelected;
            view.GuildSelected += OnGuildSelected;
            view.CustomiseSelected += OnCustomiseSelected;
            view.FightMenuSelected += OnFightMenuSelected;
            view.MapSelected += OnMapSelected;

            // Starts the menu music and stops the Background1 channel on each activation.
            AudioManager.PlayBackgroundMusic("menu_music", 0);
            AudioManager.StopAudioChannel(AudioChannelType.Background1);

            // Unregistering first clears any of these keys still registered before RegisterDLS
            // adds them again.
            UnregisterDLS();
            RegisterDLS();

            refreshRoostersSignal.Event += CheckForRoosters;

            // Dispatched after the actions are registered, so anything reacting to the
            // main-menu-enter event can already call the MenuButtons actions.
            DLSManager.DispatchEvent("ON_MAIN_MENU_ENTER", null);

            // The currency add buttons show only once the tutorial is complete.
            userBarView.SetAddButtonsVisibility(Global.TutorialComplete);
        }

        /// <summary>
        /// Mirrors Activate by removing the same handlers and action keys. The music and the
        /// add-button state are left as they are.
        /// </summary>
        public override void Deactivate(bool force)
        {
            viewChangedSignal.Event -= OnViewChangedEvent;

            view.DojoSelected -= OnDojoSelected;
            view.ShopSelected -= OnShopSelected;
            view.GuildSelected -= OnGuildSelected;
            view.CustomiseSelected -= OnCustomiseSelected;
            view.FightMenuSelected -= OnFightMenuSelected;
            view.MapSelected -= OnMapSelected;

            refreshRoostersSignal.Event -= CheckForRoosters;

            UnregisterDLS();
        }

        /// <summary>
        /// Maps each MenuButtons key to a handler taking a bool, a string or no argument. Handlers
        /// on view and userBarView are bound to the instances created in Initialise, so this must
        /// run after it. Every key registered here is unregistered in UnregisterDLS.
        /// </summary>
        private void RegisterDLS()
        {
            DLSManager.RegisterAction<bool>("MenuButtons.SetFreeRewardVisibility", SetFreeRewardVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetRewardsVisibility", SetRewardsVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetVictoryRewardVisibility", SetVictoryRewardVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetUserInfoVisibility", SetUserInfoVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetCurrencyBarsVisibility", SetCurrencyBarsVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetSettingsButtonVisibility", SetSettingsButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetGuildButtonVisibility", view.SetGuildButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetShopButtonVisibility", view.SetShopButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetCustomiseButtonVisibility", view.SetCustomiseButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetMovesButtonVisibility", view.SetMovesButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetFightButtonVisibility", view.SetFightButtonVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetSidebarVisibility", view.SetSidebarVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.SetCurrencyAddVisbility", userBarView.SetAddButtonsVisibility);
            DLSManager.RegisterAction<bool>("MenuButtons.EnableLeaderboardButton", EnableLeaderboardButton);
            DLSManager.RegisterAction<bool>("MenuButtons.SetGuildButtonEnabled", view.SetGuildButtonEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetShopButtonEnabled", view.SetShopButtonEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetCustomiseButtonEnabled", view.SetCustomiseButtonEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetMovesButtonEnabled", view.SetMovesButtonEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetFightButtonEnabled", view.SetFightButtonEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetGuildButtonPulseEnabled", view.SetGuildButtonPulseEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetShopButtonPulseEnabled", view.SetShopButtonPulseEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetCustomiseButtonPulseEnabled", view.SetCustomiseButtonPulseEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetMovesButtonPulseEnabled", view.SetMovesButtonPulseEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetMapButtonPulseEnabled", view.SetMapButtonPulseEnabled);
            DLSManager.RegisterAction<bool>("MenuButtons.SetFightButtonPulseEnabled", view.SetFightButtonPulseEnabled);
            DLSManager.RegisterAction<string>("MenuButtons.ShowMenuVignette", view.ShowMenuVignette);
            DLSManager.RegisterAction("MenuButtons.HideMenuVignette", view.HideMenuVignette);
            DLSManager.RegisterAction<string>("MenuButtons.ShowFighterUnlockView", ShowFighterUnlockView);
            DLSManager.RegisterAction<string>("MenuButtons.RemoveAllRoosters", RemoveAllRoosters);
            DLSManager.RegisterAction<string>("MenuButtons.ChangeToMenu", DLS_ChangeToMenu);
        }

        /// <summary>
        /// Looks up the fighter's static model by id and switches to the fighter-unlock view,
        /// passing it as the view's data.
        /// </summary>
        public void ShowFighterUnlockView(string fighterId)
        {
            SMFighterClass shoes = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterId);
            viewLauncher.ChangeView(ViewType.FighterUnlockView, new FighterUnlockView.Data(shoes), true);
        }

        /// <summary>
        /// Parses the name case-insensitively; a name matching no RoosterMenuType makes Enum.Parse
        /// throw before anything is removed. Otherwise it clears the stored roosters for that type,
        /// then hides its badge.
        /// </summary>
        public void RemoveAllRoosters(string roosterTypeString)
        {
            RoosterMenuType type = (RoosterMenuType)System.Enum.Parse(typeof(RoosterMenuType), roosterTypeString, true);
            RoosterManager.RemoveAllRoosters(type);
            view.RemoveRooster(type);
        }

        /// <summary>
        /// Removes each of the 30 keys that RegisterDLS adds.
        /// </summary>
        private void UnregisterDLS()
        {
            DLSManager.Unregister("MenuButtons.SetFreeRewardVisibility");
            DLSManager.Unregister("MenuButtons.SetRewardsVisibility");
            DLSManager.Unregister("MenuButtons.SetVictoryRewardVisibility");
            DLSManager.Unregister("MenuButtons.SetUserInfoVisibility");
            DLSManager.Unregister("MenuButtons.SetSettingsButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetGuildButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetShopButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetCustomiseButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetMovesButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetFightButtonVisibility");
            DLSManager.Unregister("MenuButtons.SetSidebarVisibility");
            DLSManager.Unregister("MenuButtons.SetCurrencyBarsVisibility");
            DLSManager.Unregister("MenuButtons.EnableLeaderboardButton");
            DLSManager.Unregister("MenuButtons.SetGuildButtonEnabled");
            DLSManager.Unregister("MenuButtons.SetShopButtonEnabled");
            DLSManager.Unregister("MenuButtons.SetCustomiseButtonEnabled");
            DLSManager.Unregister("MenuButtons.SetMovesButtonEnabled");
            DLSManager.Unregister("MenuButtons.SetFightButtonEnabled");
            DLSManager.Unregister("MenuButtons.ShowMenuVignette");
            DLSManager.Unregister("MenuButtons.HideMenuVignette");
            DLSManager.Unregister("MenuButtons.SetGuildButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetShopButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetCustomiseButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetMovesButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetFightButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetMapButtonPulseEnabled");
            DLSManager.Unregister("MenuButtons.SetCurrencyAddVisbility");
            DLSManager.Unregister("MenuButtons.ShowFighterUnlockView");
            DLSManager.Unregister("MenuButtons.RemoveAllRoosters");
            DLSManager.Unregister("MenuButtons.ChangeToMenu");
        }

        /// <summary>
        /// Lets a script open a menu by name through the same handlers the buttons use, so the
        /// tutorial events and the ChangeMenu check still apply. Matching is exact and
        /// case-sensitive: "map" opens the map, but "Map", an unknown name or null falls to the
        /// default and opens the shop. "pvp" goes to the main menu through the fight handler.
        /// </summary>
        private void DLS_ChangeToMenu(string menuName)
        {
            switch (menuName)
            {
                case "map":
                    OnMapSelected(this);
                    break;
                case "pvp":
                    OnFightMenuSelected(this);
                    break;
                case "customise":
                    OnCustomiseSelected(this);
                    break;
                case "guild":
                    OnGuildSelected(this);
                    break;
                case "dojo":
                    OnDojoSelected(this);
                    break;
                default:
                    OnShopSelected(this);
                    break;
            }
        }

        /// <summary>
        /// Each select handler below dispatches its tutorial event only while the tutorial is
        /// incomplete. It then calls ChangeMenu with its target view, fade setting and user-bar
        /// flags; the source argument is not used.
        /// </summary>
        private void OnMapSelected(object source)
        {
            if (!Global.TutorialComplete)
            {
                DLSManager.DispatchEvent("ON_MAP_SELECT", null);
            }

            ChangeMenu(ViewType.MapView, true, UserInfoHideFlags.None);
        }

        /// <summary>
        /// Unlike the other handlers, this dispatches ON_PVP_SELECT whether or not the tutorial is
        /// complete, and its target is the main menu.
        /// </summary>
        private void OnFightMenuSelected(object source)
        {
            DLSManager.DispatchEvent("ON_PVP_SELECT", null);
            ChangeMenu(ViewType.MainMenu, true, UserInfoHideFlags.None);
        }

        private void OnCustomiseSelected(object source)
        {
            if (!Global.TutorialComplete)
            {
                DLSManager.DispatchEvent("ON_CUSTOMISE_SELECT", null);
            }
            // Customise and guild switch with fade set to false; the other handlers pass true.
            ChangeMenu(ViewType.Customise, false, UserInfoHideFlags.None);
        }

        private void OnGuildSelected(object source)
        {
            if (!Global.TutorialComplete)
            {
                DLSManager.DispatchEvent("ON_GUILDS_SELECT", null);
            }
            ChangeMenu(ViewType.Guild, false, UserInfoHideFlags.None);
        }

        private void OnDojoSelected(object source)
        {
            if (!Global.TutorialComplete)
            {
                DLSManager.DispatchEvent("ON_DOJO_SELECT", null);
            }

            ChangeMenu(ViewType.DojoPanel, true, UserInfoHideFlags.None);
        }

        private void OnShopSelected(object source)
        {
            if (!Global.TutorialComplete)
            {
                DLSManager.DispatchEvent("ON_SHOP_SELECT", null);
            }

            // The shop is the only target that passes FighterLevel instead of None.
            ChangeMenu(ViewType.ShopPanel, true, UserInfoHideFlags.FighterLevel);
        }

        /// <summary>
        /// Runs for each view-changed signal event: it highlights the matching button, sets the
        /// user bar layout for the menu views, and records the view as active. For example, MapView
        /// fires the bar with ReducedBar and Guild with RepositionedBar. A view not listed leaves
        /// the bar unchanged but still becomes activeView.
        /// </summary>
        private void OnViewChangedEvent(ViewType viewType)
        {
            view.ChangeActiveButton(viewType);

            switch (viewType)
            {
                case ViewType.MainMenu:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.None);
                    activeView = viewType;
                    break;
                case ViewType.Customise:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.RepositionedBar);
                    break;
                case ViewType.Guild:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.RepositionedBar);
                    break;
                case ViewType.DojoPanel:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.ReducedBar);
                    break;
                case ViewType.ShopPanel:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.ReducedBar);
                    break;
                case ViewType.MapView:
                    changeUserBarInfo.Fire(true, UserInfoHideFlags.ReducedBar);
                    break;
                default:
                    break;
            }

            // Set after the switch in every case, so a later ChangeMenu to this same view is
            // ignored.
            activeView = viewType;
        }

        /// <summary>
        /// The single path for menu switches. It returns early when the target is already
        /// activeView, so a request for the current view fires no triggers. Otherwise the main menu
        /// object is activated first, then the user bar is updated, then the main-view-changed
        /// trigger gets the old and new views. That trigger must fire before activeView is
        /// overwritten, or both of its arguments would be the new view.
        /// </summary>
        private void ChangeMenu(ViewType viewType, bool fade, UserInfoHideFlags flags)
        {
            if (activeView == viewType)
            {
                return;
            }

            mainMenuView.gameObject.SetActive(true);

            changeUserBarInfo.Fire(fade, flags);
            mainViewChangedTrigger.Fire(activeView, viewType);

            // The view change runs with no passthrough data. activeView is set right after, so it
            // is current even if no view-changed event follows.
            changeViewCommand.Execute(viewType, null, true);
            activeView = viewType;
        }
    }
}
