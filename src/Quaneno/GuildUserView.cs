/*
 * Renders one member row in a guild's member list: name, role, donation total and rank, plus an
 * overlay with transfer and kick buttons. Init fills the row from a GuildUserData and decides
 * which of the two actions exist. Tapping the row shows the overlay, and the transfer and kick
 * buttons raise events carrying the member's id for the parent view to handle. Enable and Disable
 * only toggle the two action buttons and leave the row button as Init set it.
 */
namespace Pellabex.Quaneno
{
    using Pellabex.Quaneno.Net;
    using Pellabex.Assets;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class GuildUserView : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private TextMeshProUGUI textIndex;

        [SerializeField]
        private TextMeshProUGUI textName;

        [SerializeField]
        private TextMeshProUGUI textRole;

        [SerializeField]
        private TextMeshProUGUI textDonation;

        [SerializeField]
        private Image rankIcon;

        [SerializeField]
        private TextMeshProUGUI rankNumber;

        [SerializeField]
        private GameObject buttonOverlay;

        [SerializeField]
        private TextMeshProUGUI textOverlayName;

        [SerializeField]
        private Button transferButton;

        [SerializeField]
        private Button kickButton;

        [SerializeField]
        private TextMeshProUGUI textDonationLabel;

        [SerializeField]
        private TextMeshProUGUI textTransferButtonLabel;

        [SerializeField]
        private TextMeshProUGUI textKickButtonLabel;

        /// <summary>
        /// Kept so the action buttons can report the member's id after Init has run.
        /// </summary>
        private GuildUserData guildUserData;

        public delegate void OnTransferEventHandler(int guildUserId);

        public event OnTransferEventHandler OnTransfer;

        public delegate void OnKickEventHandler(int guildUserId);

        public event OnKickEventHandler OnKick;

        public void Init(GuildUserData guildUserData, bool enableTransfer, bool enableKick)
        {
            this.guildUserData = guildUserData;

            textName.text = guildUserData.name;
            textRole.SetLocale(GuildPanelView.GetUserRoleLocale(guildUserData.role));
            textDonation.text = guildUserData.donated.ToString();

            // Uses the same SMRank lookup as GuildPanelView.SetRankIcon, followed by SetNativeSize
            // so the icon takes the sprite's own pixel size.
            SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty(typeof(SMRank).ToString(), "Rank", guildUserData.rank);
            rankIcon.sprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);

            rankIcon.SetNativeSize();
            rankNumber.text = guildUserData.rank.ToString();

            textOverlayName.text = guildUserData.name;
            // The overlay starts hidden on every Init; OnClick shows it and OnButtonOverlayClick
            // hides it again.
            buttonOverlay.gameObject.SetActive(false);

            // When neither action is allowed the row button becomes non-interactable. Each action
            // button is also hidden on its own when not allowed, so a row can offer only transfer
            // or only kick.
            if (!enableTransfer && !enableKick)
            {
                button.interactable = false;
            }

            if (!enableTransfer)
            {
                transferButton.gameObject.SetActive(false);
            }

            if (!enableKick)
            {
                kickButton.gameObject.SetActive(false);
            }

            textDonationLabel.SetLocale("guild_user_donation");
            textTransferButtonLabel.SetLocale("guild_user_transfer");
            textKickButtonLabel.SetLocale("guild_user_kick");
        }

        /// <summary>
        /// The index is a display position supplied by the caller; GuildView counts it from 1.
        /// </summary>
        public void SetIndex(int index)
        {
            textIndex.text = index.ToString();
        }

        public void Disable()
        {
            transferButton.interactable = false;
            kickButton.interactable = false;
        }

        public void Enable()
        {
            transferButton.interactable = true;
            kickButton.interactable = true;
        }

        public void OnClick()
        {
            buttonOverlay.gameObject.SetActive(true);
        }

        public void OnButtonOverlayClick()
        {
            buttonOverlay.gameObject.SetActive(false);
        }

        public void OnTransferButtonClick()
        {
            if (OnTransfer != null)
            {
                OnTransfer(guildUserData.id);
            }
        }

        public void OnKickButtonClick()
        {
            if (OnKick != null)
            {
                OnKick(guildUserData.id);
            }
        }
    }

}
