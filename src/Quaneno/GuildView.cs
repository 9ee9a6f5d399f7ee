/*
 * Shows one guild's details and member list, and turns button presses into events for a
 * controller. Init fills the badge, texts and counts, and finds the local user among the members
 * to decide join, leave, transfer and kick availability. It then rebuilds one GuildUserView row
 * per member and forwards their transfer and kick events through its own OnTransfer and OnKick.
 * Show and Hide also toggle the menu's settings button through a DLS action, hiding it while this
 * view is visible. Enable and Disable cascade to every member row.
 */
namespace Pellabex.Quaneno
{
    using Pellabex.Quaneno.Net;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using System.Linq;
    using Controller;
    using Pellabex.DLS;

    public class GuildView : MonoBehaviour
    {
        [SerializeField]
        private GuildBadgeView guildBadge;

        [SerializeField]
        private TextMeshProUGUI textName;

        [SerializeField]
        private TextMeshProUGUI textDescription;

        [SerializeField]
        private TextMeshProUGUI textUserCount;

        [SerializeField]
        private TextMeshProUGUI textRank;

        [SerializeField]
        private TextMeshProUGUI textOpen;

        [SerializeField]
        private TextMeshProUGUI textMinimumRank;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button joinButton;

        [SerializeField]
        private Button leaveButton;

        [SerializeField]
        private RectTransform userContainer;

        [SerializeField]
        private TextMeshProUGUI textJoinButtonLabel;

        [SerializeField]
        private TextMeshProUGUI textLeaveButtonLabel;

        [SerializeField]
        private TextMeshProUGUI textUserCountLabel;

        [SerializeField]
        private TextMeshProUGUI textRankLabel;

        [SerializeField]
        private TextMeshProUGUI textDonationLabel;

        [SerializeField]
        private TextMeshProUGUI textOpenLabel;

        [SerializeField]
        private TextMeshProUGUI textMinimumRankLabel;

        private GuildData guildData;

        /// <summary>
        /// Holds the rows created by the latest Init; ClearUsers empties it after removing their
        /// handlers.
        /// </summary>
        private List<GuildUserView> guildUsers = new List<GuildUserView>();

        public delegate void OnJoinEventHandler(int guildId);

        public delegate void OnLeaveEventHandler(int guildId);

        public delegate void OnTransferEventHandler(int guildUserId);

        public delegate void OnKickEventHandler(int guildUserId);

        public event OnJoinEventHandler OnJoin;

        public event OnLeaveEventHandler OnLeave;

        public event OnTransferEventHandler OnTransfer;

        public event OnKickEventHandler OnKick;

        public void Init(GuildData guildData, GuildUserData[] users, bool userHasGuild)
        {
            this.guildData = guildData;

            guildBadge.Init(guildData.badgeBackground, guildData.badgeForeground,
                            guildData.badgeBackgroundDye0, guildData.badgeBackgroundDye1,
                            guildData.badgeForegroundDye, true);

            textName.text = guildData.name;
            textDescription.text = guildData.description;
            textOpen.SetLocale(guildData.open ? "guild_open" : "guild_closed");
            textMinimumRank.text = guildData.minimumRank.ToString();
            // Shows the member count over the controller's cap, so 12 members with a cap of 30
            // reads "12/30".
            textUserCount.text = string.Format("{0}/{1}", guildData.userCount, GuildPanelController.GuildMaxUsers);

            // Clearing first stops a second Init from stacking new rows on top of the old ones.
            ClearUsers();
            bool userInGuild = false;
            bool owner = false;
            // The loop stops at the first entry matching the local user's id, and only that
            // entry's role decides whether the user is owner.
            foreach (GuildUserData guildUserData in users)
            {
                if (guildUserData.id == Global.User.Id)
                {
                    userInGuild = true;
                    if (guildUserData.role == "OWNER")
                    {
                        owner = true;
                    }
                    break;
                }
            }

            textRank.text = guildData.rank.ToString();

            // Show extra buttons if applicable
            if (userInGuild)
            {
                joinButton.gameObject.SetActive(false);
                // A non-owner can always leave, but an owner only when they are the single member.
                // An owner in a 3-member guild therefore sees no leave button.
                leaveButton.gameObject.SetActive(!owner || users.Length == 1);
            }
            else
            {
                // Join appears only when users holds fewer entries than the cap, the guild is
                // open, and the fighter's Rank is at most minimumRank. With minimumRank 10, rank 7
                // can join and rank 12 cannot.
                joinButton.gameObject.SetActive(users.Length < GuildPanelController.GuildMaxUsers && guildData.open && Global.User.Fighter.Rank <= guildData.minimumRank);
                leaveButton.gameObject.SetActive(false);
            }

            // Sort users by role, then by level
            IEnumerable<GuildUserData> orderedUsers = users.ToList().OrderByDescending(item => item.role).ThenBy(item => item.level).ToList();
            // Roles are compared as strings in descending order with the default comparer, and
            // levels in ascending order. Because LINQ ordering is stable, ties keep their order
            // from users. The sorted rows are numbered from 1.
            int userIndex = 1;
            foreach (GuildUserData guildUserData in orderedUsers)
            {
                // Only an owner gets transfer and kick, and never on their own row.
                bool enableTransfer = owner && guildUserData.id != Global.User.Id;
                bool enableKick = owner && guildUserData.id != Global.User.Id;

                // Create the guild user prefab and add listeners
                GameObject guildUserGO = Instantiate(Resources.Load<GameObject>("Prefabs/Guilds/GuildUserEntry"));
                GuildUserView guildUserView = guildUserGO.GetComponent<GuildUserView>();
                guildUserView.Init(guildUserData, enableTransfer, enableKick);
                guildUserView.SetIndex(userIndex++);
                guildUsers.Add(guildUserView);
                // These subscriptions are removed in ClearUsers before each row is destroyed.
                guildUserView.OnTransfer += GuildUserOnTransfer;
                guildUserView.OnKick += GuildUserOnKick;
                // Passing false keeps the prefab's local layout values under the container.
                guildUserGO.transform.SetParent(userContainer, false);
            }

            textJoinButtonLabel.SetLocale("guild_info_join");
            textLeaveButtonLabel.SetLocale("guild_info_leave");
            textUserCountLabel.SetLocale("guild_info_user_count");
            textRankLabel.SetLocale("guild_info_rank");
            textDonationLabel.SetLocale("guild_info_donation");
            textOpenLabel.SetLocale("guild_info_open");
            textMinimumRankLabel.SetLocale("guild_info_minimum_rank");
        }

        public void Disable()
        {
            closeButton.interactable = false;
            joinButton.interactable = false;
            leaveButton.interactable = false;
            
            foreach (GuildUserView guildUser in guildUsers)
            {
                guildUser.Disable();
            }
        }

        public void Enable()
        {
            closeButton.interactable = true;
            joinButton.interactable = true;
            leaveButton.interactable = true;

            foreach (GuildUserView guildUser in guildUsers)
            {
                guildUser.Enable();
            }
        }

        public void Show()
        {
            // Invokes the named DLS action with false to hide the settings button while this view
            // is up; Hide passes true to restore it.
            DLSManager.CallAction("MenuButtons.SetSettingsButtonVisibility", new object[] { false }, string.Empty);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            DLSManager.CallAction("MenuButtons.SetSettingsButtonVisibility", new object[] { true }, string.Empty);
            gameObject.SetActive(false);
        }

        public void OnCloseButtonClick()
        {
            Hide();
        }

        public void OnJoinButtonClick()
        {
            if (OnJoin != null)
            {
                OnJoin(guildData.id);
            }
        }

        public void OnLeaveButtonClick()
        {
            if (OnLeave != null)
            {
                OnLeave(guildData.id);
            }
        }

        /// <summary>
        /// Relays a row's event unchanged, so listeners subscribe once on GuildView rather than on
        /// each row.
        /// </summary>
        private void GuildUserOnTransfer(int guildUserId)
        {
            if (OnTransfer != null)
            {
                OnTransfer(guildUserId);
            }
        }

        private void GuildUserOnKick(int guildUserId)
        {
            if (OnKick != null)
            {
                OnKick(guildUserId);
            }
        }

        /// <summary>
        /// Handlers are removed before Destroy so destroyed rows cannot call back into this view.
        /// </summary>
        private void ClearUsers()
        {
            if (guildUsers.Count > 0)
            {
                foreach (GuildUserView guildUser in guildUsers)
                {
                    guildUser.OnTransfer -= GuildUserOnTransfer;
                    guildUser.OnKick -= GuildUserOnKick;
                    Destroy(guildUser.gameObject);
                }
                guildUsers.Clear();
            }
        }

        private void OnDestroy()
        {
            ClearUsers();
        }
    }
}
