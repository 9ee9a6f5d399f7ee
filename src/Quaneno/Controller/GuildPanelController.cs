/*
 * Runs the guild panel by turning view events into NetworkManager requests and server replies into
 * view updates and static guild state. A forced Activate subscribes the handlers and asks for the
 * user's guild. That reply either joins guild chat (for a member) or fetches the guild list (for a
 * non-member). Most requests disable the view first and the matching reply enables it again. The
 * static membership properties are public, so other code can read them, and every membership reply
 * overwrites them. Deactivate unsubscribes everything.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno.Controller {
    public class GuildPanelController : ControllerBase<GuildPanelView> {
        /// <summary>
        /// Read from config in Initialise. CreateGuildOnCreate compares it with the user's soft
        /// currency before it sends a create request.
        /// </summary>
        public static int GuildCreationPrice { get; private set; }
        public static int GuildMaxUsers { get; private set; }
        /// <summary>
        /// Static membership state. Replies to get, create, join, transfer and kick set these three
        /// together, and a leave ack clears them.
        /// </summary>
        public static bool UserHasGuild { get; private set; }
        public static GuildData UserGuildData { get; private set; }
        public static GuildUserData[] UserGuildUserData { get; private set; }

        /// <summary>
        /// Sent as a chat line to subscribe to guild chat. A GuildChat reply with exactly this text
        /// is the join response, carrying the user list and log, not a message to display.
        /// </summary>
        private const string CHAT_JOIN_MESSAGE = "/join";
        /// <summary>
        /// A GuildChat reply with exactly this text goes to ProcessLeaveChat and is not shown as a
        /// message.
        /// </summary>
        private const string CHAT_LEAVE_MESSAGE = "/leave";

        [Inject] private PopupFactory popupFactory;
        [Inject] private RefreshViewSignal.Trigger refreshViewSignalTrigger;
        [Inject] private CameraController cameraController;
        [Inject] private MainViewChangedSignal.Trigger mainViewChangedTrigger;
        [Inject] private ViewLauncher viewLauncher;
        [Inject] private UpdateXPDisplaySignal.Trigger updateXPDisplayTrigger;
        [Inject] private RefreshRoostersSignal.Trigger refreshRoostersTrigger;

        /// <summary>
        /// Set at the end of Initialise. A GameInit reply only triggers a guild refetch once this
        /// is true.
        /// </summary>
        private bool initialised;
        /// <summary>
        /// Activate can run more than once. This guard stops the handlers being added twice, which
        /// would make each event fire its handler twice.
        /// </summary>
        private bool handlersAdded;
        /// <summary>
        /// Which panel is shown: 0 chat, 1 guild explorer, 2 create guild. It starts at -1 so that
        /// the first tab change is never ignored.
        /// </summary>
        private int currentPanelIndex = -1;
        /// <summary>
        /// Stored when a donation is sent, so ProcessDonateGuildTactic can start the XP display at
        /// the donating widget's position.
        /// </summary>
        private Transform sourceTransform;

        /// <summary>
        /// These fields hold the target between opening a confirmation popup and the user's choice.
        /// Both popup callbacks reset them to -1.
        /// </summary>
        private int leaveGuildId;
        private int transferGuildUserId;

        /* 
         * ControllerBase implementation
         */

        public override void Initialise() {
            base.Initialise();

            // Config is read before view.Init, so these values are set before the view is first
            // initialised.
            GuildCreationPrice = ConfigManager.GetConfig<int>("guild_creation_price");
            GuildMaxUsers = ConfigManager.GetConfig<int>("guild_max_users");

            view.Init();

            initialised = true;
        }

        public override void Activate(object passthroughData, bool force) {
            // Activations without force return before subscribing or sending anything.
            if(!force) {
                return;
            }

            // Handlers are attached before the request goes out, so the GetUserGuild reply is
            // caught.
            AddEventHandlers();
            NetworkManager.SendGetUserGuildMessage();

            // The camera's customise-menu position and snapshot clearing are used for this panel.
            cameraController.GetCamera<MainMenuCamera>().GoToCustomiseMenuPosition();
            cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
        }

        public override void Deactivate(bool force) {
            // Unsubscribes whether or not force is set.
            RemoveEventHandlers();
        }


        /* 
         * Main implementation
         */
        private void AddEventHandlers() {
            if(handlersAdded) {
                return;
            }
            handlersAdded = true;

            // These are static events. They must be removed in RemoveEventHandlers, or the
            // controller keeps reacting after deactivation.
            NetworkManager.OnGameClientMessage += OnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += OnGameClientErrorMessage;

            view.buttonGroup.RadioButtonGroupChanged += OnRadioButtonGroupChanged;
            view.guildExplorer.OnSearch += GuildExplorerOnSearch;
            view.guildExplorer.OnSelectGuild += GuildExplorerOnSelectGuild;
            view.guild.OnJoin += GuildOnJoin;
            view.guild.OnLeave += GuildOnLeave;
            view.guild.OnTransfer += GuildOnTransfer;
            view.guild.OnKick += GuildOnKick;
            view.guildChat.OnInfo += GuildChatOnInfo;
            view.guildChat.OnMessage += GuildChatOnMessage;
            view.guildChat.OnTacticDonate += GuildChatOnTacticDonate;
            view.guildChat.OnTacticRequest += GuildChatOnTacticRequest;
            view.createGuild.OnEditGuildBadge += CreateGuildOnEditGuildBadge;
            view.createGuild.OnCreate += CreateGuildOnCreate;
            view.editGuildBadge.OnDone += EditGuildBadgeOnDone;
        }

        private void OnRadioButtonGroupChanged(int index) {
            // The Show methods set currentPanelIndex before calling SetActiveButton. If that call
            // raises this event, the matching index stops here and no duplicate request is sent.
            if(index == currentPanelIndex) {
                return;
            }

            switch(index) {
                // Guild
                case 0:
                    // The chat panel only appears when the /join reply reaches ProcessJoinChat,
                    // which also enables the view again.
                    view.Disable();
                    JoinChat();
                    break;
                // Guilds
                case 1:
                    // An empty query is sent. ProcessGetGuilds shows the result and enables the
                    // view again.
                    view.Disable();
                    NetworkManager.SendGetGuildsMessage(string.Empty);
                    break;
                // Create Guild
                case 2:
                    // The create form is shown locally with zero badge values. Nothing goes to the
                    // server, so the view is not disabled.
                    ShowCreateGuild(0, 0, 0, 0, 0);
                    break;
            }
        }

        private void OnGameClientMessage(ServerCommand command, object data = null) {
            // Each payload is cast with `as`, so a payload of the wrong type reaches its handler
            // as null.
            switch(command) {
                case ServerCommand.GameInit:
                    // GameInit can arrive before Initialise has run. The refetch only happens once
                    // the view is set up.
                    if(initialised) {
                        view.Disable();
                        NetworkManager.SendGetUserGuildMessage();
                    }
                    break;

                case ServerCommand.GetUserGuild:
                    ProcessGetUserGuild(data as GetUserGuildMessage);
                    break;

                case ServerCommand.GetGuilds:
                    ProcessGetGuilds(data as GetGuildsMessage);
                    break;

                case ServerCommand.GetGuild:
                    ProcessGetGuild(data as GetGuildMessage);
                    break;

                case ServerCommand.CreateGuild:
                    ProcessCreateGuild(data as CreateGuildMessage);
                    break;

                case ServerCommand.JoinGuild:
                    ProcessJoinGuild(data as JoinGuildMessage);
                    break;

                case ServerCommand.TransferGuild:
                    ProcessTransferGuild(data as TransferGuildMessage);
                    break;

                case ServerCommand.KickFromGuild:
                    ProcessKickFromGuild(data as KickFromGuildMessage);
                    break;

                case ServerCommand.GuildChat:
                    GuildChatMessage guildChatMessage = data as GuildChatMessage;
                    // Guild chat replies are sorted by their exact text: the join and leave
                    // markers are handled specially, and anything else is a chat line.
                    switch(guildChatMessage.message) {
                        case CHAT_JOIN_MESSAGE:
                            ProcessJoinChat(guildChatMessage);
                            break;
                        case CHAT_LEAVE_MESSAGE:
                            ProcessLeaveChat();
                            break;
                        default:
                            ProcessChatMessage(guildChatMessage);
                            break;
                    }
                    break;

                case ServerCommand.DonateGuildTactic:
                    ProcessDonateGuildTactic(data as DonateGuildTacticMessage);
                    break;

                case ServerCommand.AcceptGuildTacticDonations:
                    ProcessAcceptGuildTacticDonations(data as AcceptGuildTacticDonationMessage);
                    break;

                case ServerCommand.Ack:
                    // The ack names the client command it answers. Only LeaveGuild and
                    // RequestGuildTactic acks are acted on here, and all others are ignored.
                    AckMessage ackMessage = data as AckMessage;
                    switch(ackMessage.command) {
                        case ClientCommand.LeaveGuild:
                            ProcessLeaveGuild();
                            break;
                        case ClientCommand.RequestGuildTactic:
                            ProcessRequestGuildTactic();
                            break;
                    }
                    break;
            }
        }

        private void OnGameClientErrorMessage(ServerError error, ClientCommand command) {
            // Only errors from guild commands are handled. Errors for other commands fall through
            // without effect.
            switch(command) {
                case ClientCommand.GetUserGuild:
                case ClientCommand.GetGuilds:
                case ClientCommand.GetGuild:
                case ClientCommand.CreateGuild:
                case ClientCommand.JoinGuild:
                case ClientCommand.LeaveGuild:
                case ClientCommand.TransferGuild:
                case ClientCommand.KickFromGuild:
                case ClientCommand.GuildChat:
                case ClientCommand.RequestGuildTactic:
                case ClientCommand.DonateGuildTactic:
                    switch(error) {
                        // Command and Flow errors mean local guild state may be out of date. The
                        // view stays disabled, and the GetUserGuild reply rebuilds the panel.
                        case ServerError.Command:
                        case ServerError.Flow:
                            popupFactory.CreatePopup<ErrorPopupView.Data>(
                                new ErrorPopupView.Data("guild_flow_command_error_title", "guild_flow_command_error_content", "ok")
                            );
                            view.Disable();
                            NetworkManager.SendGetUserGuildMessage();
                            break;
                        default:
                            // For any other error, the view is enabled again so the user can retry
                            // the same action.
                            popupFactory.CreatePopup<ErrorPopupView.Data>(
                                new ErrorPopupView.Data("command_error_title", "command_error_content", "ok")
                            );
                            view.Enable();
                            break;
                    }
                    break;
            }
        }

        private void ProcessGetUserGuild(GetUserGuildMessage message) {
            // hasGuild picks the path: a member goes to chat, a non-member to the guild list.
            UserHasGuild = message.hasGuild;
            if(UserHasGuild) {
                UserGuildData = message.guild;
                UserGuildUserData = message.users;
                // Copies the guild onto the user model so code outside this panel sees the
                // membership.
                Global.User.UpdateGuildData(UserGuildData);
                JoinChat();
            }
            else {
                NetworkManager.SendGetGuildsMessage(string.Empty);
            }
            // Members get the chat tab and lose the create tab; non-members get the opposite.
            UpdateRadioButtons();
        }

        private void ProcessGetGuilds(GetGuildsMessage message) {
            ShowGuilds(message.guilds);
            // The list is drawn before the view is enabled, so input returns only once results are
            // visible.
            view.Enable();
        }

        private void ProcessGetGuild(GetGuildMessage message) {
            ShowGuild(message.guild, message.users);
            view.Enable();
        }

        private void ProcessCreateGuild(CreateGuildMessage message) {
            UserHasGuild = true;
            UserGuildData = message.guild;
            UserGuildUserData = message.users;
            Global.User.UpdateGuildData(UserGuildData);
            // The reply's balance replaces the local one, so the creation price is applied as the
            // server reports it. The refresh signal updates other views that show currency.
            Global.User.SetSoftCurrency(message.softCurrency);
            refreshViewSignalTrigger.Fire();
            JoinChat();
            UpdateRadioButtons();
        }

        private void ProcessJoinGuild(JoinGuildMessage message) {
            UserHasGuild = true;
            UserGuildData = message.guild;
            UserGuildUserData = message.users;
            Global.User.UpdateGuildData(UserGuildData);
            JoinChat();
            UpdateRadioButtons();
        }

        /// <summary>
        /// Leaving arrives only as an ack with no payload, so all state is cleared locally. A null
        /// guild is passed to the user model.
        /// </summary>
        private void ProcessLeaveGuild() {
            UserHasGuild = false;
            UserGuildData = null;
            UserGuildUserData = null;
            Global.User.UpdateGuildData(UserGuildData);
            // A former member lands on the guild explorer, like any non-member.
            NetworkManager.SendGetGuildsMessage(string.Empty);
            UpdateRadioButtons();
        }

        /// <summary>
        /// After handing over leadership the local guild state is taken from the reply and the
        /// guild page is shown.
        /// </summary>
        private void ProcessTransferGuild(TransferGuildMessage message) {
            // Unlike create and join, this does not update Global.User or rejoin chat. The member
            // list from the reply is shown on the guild page.
            UserHasGuild = true;
            UserGuildData = message.guild;
            UserGuildUserData = message.users;
            ShowGuild(message.guild, message.users);
            view.Enable();
            UpdateRadioButtons();
        }

        private void ProcessKickFromGuild(KickFromGuildMessage message) {
            // The caller keeps membership. The reply's member list, now without the kicked user,
            // replaces the cache and is shown.
            UserHasGuild = true;
            UserGuildData = message.guild;
            UserGuildUserData = message.users;
            ShowGuild(message.guild, message.users);
            view.Enable();
            UpdateRadioButtons();
        }

        private void ProcessJoinChat(GuildChatMessage message) {
            // Chat is shown only for members. For others the view is simply enabled again.
            if(UserHasGuild) {
                // Uses the cached guild data together with the user list and log carried by the
                // /join reply.
                ShowChat(UserGuildData, message.users, message.log);
            }
            view.Enable();
            UpdateRadioButtons();
        }

        private void ProcessLeaveChat() {

        }

        private void ProcessChatMessage(GuildChatMessage message) {
            // Any chat text other than the two markers is added as a message.
            view.guildChat.AddMessage(message.message, true);
        }

        /// <summary>
        /// The reply carries absolute totals, so gains are found by comparing them with values
        /// captured before the update.
        /// </summary>
        private void ProcessDonateGuildTactic(DonateGuildTacticMessage message) {
            User user = Global.User;
            UserFighter fighter = user.Fighter;

            // The tactic's XP is only updated if the fighter owns that tactic.
            if(fighter.HasTactic(message.tacticId)) {
                fighter.GetTactic(message.tacticId).SetTotalXp(message.tacticXp, true);
            }
            // Soft currency and XP are captured before SetSoftCurrency overwrites the balance.
            int softCurrency = user.SoftCurrency;
            int xp = user.Fighter.Xp;
            user.SetSoftCurrency(message.softCurrency);
            view.guildChat.UpdateTacticRequestView(message.userId, message.tacticId, message.requestedTacticXp);

            // For example, a balance of 100 before and 130 in the reply gives a diff of 30, shown
            // as a "+30" vanishing text. A message.xp of 520 against 500 animates from 500 to 520.
            int softCurrencyDiff = user.SoftCurrency - softCurrency;
            int xpDiff = message.xp - xp;
            if(xpDiff > 0) {
                // This needs the sourceTransform stored by GuildChatOnTacticDonate before the
                // reply arrived.
                updateXPDisplayTrigger.Fire(message.xp, xp, sourceTransform.position);
            }
            if(softCurrencyDiff > 0) {
                string str = string.Empty;
                if (softCurrencyDiff > 0) {
		            str += "<sprite=1><color=#ffcc00>+" + softCurrencyDiff + "</color>";
	            }
                ViewUtils.ShowVanishingText(str);
            }

            if(UserGuildUserData != null) {
                // Updates the donated total on the first cached member whose id matches the local
                // user.
                foreach(GuildUserData userGuildUserData in UserGuildUserData) {
                    if(userGuildUserData.id == user.Id) {
                        userGuildUserData.donated = message.donatedTacticXp;
                        break;
                    }
                }
            }

            // Fired after the user model changes, so views that list roosters can refresh.
            refreshRoostersTrigger.Fire();
        }

        /// <summary>
        /// Each donation for a tactic the fighter owns adds its XP and queues a delayed notice. n
        /// counts only the notices shown, so delays rise without gaps. For example, with donations
        /// for an owned tactic, an unowned one, then an owned one, the owned ones get delay indices
        /// 0 and 1.
        /// </summary>
        private void ProcessAcceptGuildTacticDonations(AcceptGuildTacticDonationMessage message) {
            if(message.donations != null) {
                int n = 0;
                for(int i = 0; i < message.donations.Length; i++) {
                    GuildTacticDonationData guildTacticDonationData = message.donations[i];
                    if(Global.User.Fighter.HasTactic(guildTacticDonationData.tacticId)) {
                        Global.User.Fighter.GetTactic(guildTacticDonationData.tacticId).AddXP(guildTacticDonationData.tacticXp);
                        // The tactic's static model supplies the localised name shown in the
                        // notice.
                        SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(guildTacticDonationData.tacticId);
                        PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(ViewUtils.ShowVanishingTextDelayed("Received <color=#ffcc00>" + guildTacticDonationData.tacticXp + "</color> <color=#00ccff>" + LocalisationManager.GetLocale(tactic.Name.Id) + "</color> from <color=#00ff00>" + guildTacticDonationData.donorUserName + "</color>", n++));
                    }
                }
            }
        }

        private void ProcessRequestGuildTactic() {
            // Rejoining chat reloads the log and users through ProcessJoinChat, which also enables
            // the view disabled in GuildChatOnTacticRequest.
            JoinChat();
        }

        private void GuildExplorerOnSearch(string query) {
            view.Disable();
            // The search text is sent as the query, and ProcessGetGuilds shows the results.
            NetworkManager.SendGetGuildsMessage(query);
        }

        private void GuildExplorerOnSelectGuild(int guildId) {
            view.Disable();
            NetworkManager.SendGetGuildMessage(guildId);
        }

        private void GuildOnJoin(int guildId) {
            // A member must leave their current guild before joining another, so only an
            // explanatory popup is shown.
            if(UserHasGuild) {
                popupFactory.CreatePopup<ErrorPopupView.Data>(
                    new ErrorPopupView.Data("guild_leave_for_join_popup_title".ToLocale(), "guild_leave_for_join_popup_content".ToLocale(), "ok".ToLocale())
                );
            }
            else {
                view.Disable();
                NetworkManager.SendJoinGuildMessage(guildId);
            }
        }

        private void GuildOnLeave(int guildId) {
            // Kept for OnLeaveGuildPopupAccept, because the popup callbacks receive no arguments.
            leaveGuildId = guildId;
            popupFactory.CreatePopup<ErrorPopupView.Data>(
                new ErrorPopupView.Data(
                    "guild_leave_confirm_title".ToLocale(),
                    "guild_leave_confirm_content".ToLocale(),
                    "option_accept".ToLocale(),
                    OnLeaveGuildPopupAccept,
                    "option_cancel".ToLocale(),
                    OnLeaveGuildPopupCancel
                )
            );
        }

        private void OnLeaveGuildPopupAccept() {
            view.Disable();
            NetworkManager.SendLeaveGuildMessage(leaveGuildId);
            // Reset after sending so a stale id cannot be reused.
            leaveGuildId = -1;
        }

        private void OnLeaveGuildPopupCancel() {
            leaveGuildId = -1;
        }

        private void GuildOnTransfer(int guildUserId) {
            // Kept for OnTransferGuildPopupAccept, because the popup callbacks take no arguments.
            transferGuildUserId = guildUserId;
            popupFactory.CreatePopup<ErrorPopupView.Data>(
                new ErrorPopupView.Data(
                    "guild_transfer_confirm_title".ToLocale(),
                    "guild_transfer_confirm_content".ToLocale(),
                    "option_accept".ToLocale(),
                    OnTransferGuildPopupAccept,
                    "option_cancel".ToLocale(),
                    OnTransferGuildPopupCancel
                )
            );
        }

        private void OnTransferGuildPopupAccept() {
            view.Disable();
            NetworkManager.SendTransferGuildMessage(transferGuildUserId);
            transferGuildUserId = -1;
        }

        private void OnTransferGuildPopupCancel() {
            transferGuildUserId = -1;
        }

        private void GuildOnKick(int guildUserId) {
            // Unlike leave and transfer, kicking is sent immediately with no confirmation popup.
            view.Disable();
            NetworkManager.SendKickFromGuildMessage(guildUserId);
        }

        private void GuildChatOnInfo() {
            // Opens the user's own guild page through the same GetGuild path the explorer uses.
            if(UserHasGuild) {
                view.Disable();
                NetworkManager.SendGetGuildMessage(UserGuildData.id);
            }
        }

        private void GuildChatOnMessage(string message) {
            // Chat text is sent unchanged. The echoed reply is shown through ProcessChatMessage.
            NetworkManager.SendGuildChatMessage(message);
        }

        private void GuildChatOnTacticDonate(int userId, string tacticId, int tacticXp, Transform sourceTransform) {
            // The view is not disabled during a donation. The transform is kept only for the
            // reply's XP animation.
            this.sourceTransform = sourceTransform;
            NetworkManager.SendDonateGuildTacticMessage(userId, tacticId, tacticXp);
        }

        private void GuildChatOnTacticRequest(string tacticId) {
            // The view stays disabled until the ack leads to JoinChat and then ProcessJoinChat.
            view.Disable();
            NetworkManager.SendRequestGuildTacticMessage(tacticId);
        }

        private void CreateGuildOnEditGuildBadge(int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye) {
            // The create form's current badge values are passed to the badge editor.
            ShowEditGuildBadge(badgeBackground, badgeForeground, badgeBackgroundDye0, badgeBackgroundDye1, badgeForegroundDye);
        }

        private void CreateGuildOnCreate(string name, string description, bool open, int minimumRank, int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye) {
            // Affordability is checked locally. The actual balance afterwards comes from the
            // CreateGuild reply.
            if(Global.User.SoftCurrency >= GuildCreationPrice) {
                view.Disable();
                NetworkManager.SendCreateGuildMessage(name, description, open, minimumRank, badgeBackground, badgeForeground, badgeBackgroundDye0, badgeBackgroundDye1, badgeForegroundDye);
            }
            else {
                // Shown instead of sending a request the user cannot afford.
                popupFactory.CreatePopup<OutOfCurrencyPopupView.Data>(
                    new OutOfCurrencyPopupView.Data("gold")
                );
            }
        }

        private void EditGuildBadgeOnDone(int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye) {
            // Returns to the create form and applies the badge values chosen in the editor.
            view.editGuildBadge.Hide();
            view.createGuild.Show();
            view.createGuild.UpdateBadge(badgeBackground, badgeForeground, badgeBackgroundDye0, badgeBackgroundDye1, badgeForegroundDye);
        }

        private void JoinChat() {
            // The server answers with a GuildChat reply carrying this same marker.
            // OnGameClientMessage routes that reply to ProcessJoinChat.
            NetworkManager.SendGuildChatMessage(CHAT_JOIN_MESSAGE);
        }

        private void ShowGuild(GuildData guild, GuildUserData[] users) {
            view.guild.Init(guild, users, UserHasGuild);
            view.guild.Show();
        }

        private void ShowChat(GuildData guild, GuildChatUserData[] users, string[] messageLog) {
            // The index is set before SetActiveButton, so the tab handler sees it as unchanged.
            currentPanelIndex = 0;
            view.buttonGroup.SetActiveButton(0, true);
            view.guildExplorer.Hide();
            view.guild.Hide();
            view.guildChat.Init(guild, users, messageLog);
            view.guildChat.Show();
            view.createGuild.Hide();
            view.editGuildBadge.Hide();

            // Each time chat is shown, pending tactic donations are accepted.
            // ProcessAcceptGuildTacticDonations handles the reply.
            NetworkManager.SendAcceptGuildTacticDonations();
        }

        private void ShowGuilds(GuildData[] guilds) {
            currentPanelIndex = 1;
            view.buttonGroup.SetActiveButton(1, true);
            view.guildExplorer.Init(guilds, UserHasGuild);
            view.guildExplorer.Show();
            // An empty result shows the no-result object. A null array would throw here.
            if(guilds.Length == 0) {
                view.guildExplorer.ShowNoResultObject();
            }
            view.guild.Hide();
            view.guildChat.Hide();
            view.createGuild.Hide();
            view.editGuildBadge.Hide();
        }

        private void ShowCreateGuild(int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye) {
            // Create-guild panel: marks tab 2 as active and hides every other subpanel.
            currentPanelIndex = 2;
            view.buttonGroup.SetActiveButton(2, true);
            view.guildExplorer.Hide();
            view.guild.Hide();
            view.guildChat.Hide();
            view.createGuild.Init();
            view.createGuild.Show();
            view.editGuildBadge.Hide();
        }

        /// <summary>
        /// Does not change currentPanelIndex or the active tab, so the create tab stays selected
        /// while the badge editor is open.
        /// </summary>
        private void ShowEditGuildBadge(int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye) {
            view.guildExplorer.Hide();
            view.guild.Hide();
            view.guildChat.Hide();
            view.createGuild.Hide();
            view.editGuildBadge.Init(badgeBackground, badgeForeground, badgeBackgroundDye0, badgeBackgroundDye1, badgeForegroundDye);
            view.editGuildBadge.Show();
        }

        private void UpdateRadioButtons() {
            // Tab 0 (chat) and tab 2 (create) are never visible together. Tab 1 is never hidden
            // here.
            if(UserHasGuild) {
                view.buttonGroup.ShowIndex(0);
                view.buttonGroup.HideIndex(2);
            }
            else {
                view.buttonGroup.HideIndex(0);
                view.buttonGroup.ShowIndex(2);
            }
        }

        private void RemoveEventHandlers() {
             // Mirrors AddEventHandlers. The flag makes a second Deactivate do nothing.
             if(!handlersAdded) {
                return;
            }
            handlersAdded = false;

            // The same method delegates are removed, so these unsubscribe the handlers added in
            // AddEventHandlers.
            NetworkManager.OnGameClientMessage -= OnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage -= OnGameClientErrorMessage;

            view.buttonGroup.RadioButtonGroupChanged -= OnRadioButtonGroupChanged;
            view.guildExplorer.OnSearch -= GuildExplorerOnSearch;
            view.guildExplorer.OnSelectGuild -= GuildExplorerOnSelectGuild;
            view.guild.OnJoin -= GuildOnJoin;
            view.guild.OnLeave -= GuildOnLeave;
            view.guild.OnTransfer -= GuildOnTransfer;
            view.guild.OnKick -= GuildOnKick;
            view.guildChat.OnInfo -= GuildChatOnInfo;
            view.guildChat.OnMessage -= GuildChatOnMessage;
            view.guildChat.OnTacticDonate -= GuildChatOnTacticDonate;
            view.guildChat.OnTacticRequest -= GuildChatOnTacticRequest;
            view.createGuild.OnEditGuildBadge -= CreateGuildOnEditGuildBadge;
            view.createGuild.OnCreate -= CreateGuildOnCreate;
            view.editGuildBadge.OnDone -= EditGuildBadgeOnDone;
        }
    }
}
