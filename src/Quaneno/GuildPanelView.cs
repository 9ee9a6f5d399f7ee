/*
 * Runs the guild screen as a view of type Guild. It owns a radio button group and five sub-views:
 * explorer, guild details, chat, creation and badge editor. It switches their visibility and
 * interactivity together. Init sets the starting layout with only the explorer shown, then locks
 * everything through Disable, so callers must call Enable before the panel responds to input. Two
 * static helpers are shared with the other guild views, one for rank icons and one for role locale
 * keys.
 */
namespace Pellabex.Quaneno
{
    using Pellabex.Assets;
    using Pellabex.UI;
    using Pellabex.Utils;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class GuildPanelView : ViewBase
    {
        [SerializeField]
        public RadioButtonGroup buttonGroup;

        [SerializeField]
        public GuildExplorerView guildExplorer;

        [SerializeField]
        public GuildView guild;

        [SerializeField]
        public GuildChatView guildChat;

        [SerializeField]
        public CreateGuildView createGuild;

        [SerializeField]
        public EditGuildBadgeView editGuildBadge;

        [SerializeField]
        private TextMeshProUGUI title;

        public override ViewType ViewType
        {
            get
            {
                return ViewType.Guild;
            }
        }

        /// <summary>
        /// The buttons are enabled and the sub-views shown or hidden before Disable runs, so the
        /// panel ends in its starting layout but not interactive.
        /// </summary>
        public void Init()
        {
            buttonGroup.EnableAll();
            guildExplorer.Show();
            guild.Hide();
            guildChat.Hide();
            createGuild.Hide();
            editGuildBadge.Hide();
            title.SetLocale("guild_label", true);
            Disable();
        }

        /// <summary>
        /// Only sub-views whose GameObject is active are disabled, while Enable calls Enable on
        /// every sub-view whether shown or not.
        /// </summary>
        public void Disable()
        {
            buttonGroup.DisableAll();

            if (guildExplorer.gameObject.activeSelf)
            {
                guildExplorer.Disable();
            }

            if (guild.gameObject.activeSelf)
            {
                guild.Disable();
            }

            if (guildChat.gameObject.activeSelf)
            {
                guildChat.Disable();
            }

            if (createGuild.gameObject.activeSelf)
            {
                createGuild.Disable();
            }

            if (editGuildBadge.gameObject.activeSelf)
            {
                editGuildBadge.Disable();
            }
        }

        public void Enable()
        {
            buttonGroup.EnableAll();
            guildExplorer.Enable();
            guild.Enable();
            guildChat.Enable();
            createGuild.Enable();
            editGuildBadge.Enable();
        }

        public class Factory : GameObjectFactory<GuildPanelView>, IViewFactory
        {
            /// <summary>
            /// Lets the generic view factory produce a new panel through GameObjectFactory's Create
            /// and hand it back as an IView.
            /// </summary>
            public IView Build()
            {
                return Create();
            }
        }

        /// <summary>
        /// Finds the SMRank static model whose Rank property equals rank and puts that model's
        /// small icon sprite on the image.
        /// </summary>
        public static void SetRankIcon(int rank, Image image)
        {
            SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty(typeof(SMRank).ToString(), "Rank", rank);
            image.sprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);
        }

        /// <summary>
        /// Only the exact string "OWNER" maps to the owner key, and any other role, including null,
        /// falls to the basic key.
        /// </summary>
        public static string GetUserRoleLocale(string userRole)
        {
            switch (userRole)
            {
                case "OWNER":
                    return "guild_user_role_owner";
                default:
                    return "guild_user_role_basic";
            }
        }
    }

}
