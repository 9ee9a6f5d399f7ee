/*
 * Builds the guild creation form: Init resets every choice to its starting value and fills the
 * localized labels, the UI action methods change the in-memory choices and refresh their texts,
 * and OnCreateButtonClick hands everything to OnCreate listeners. The badge is held as five plain
 * indices that this view only displays. OnEditBadgeButtonClick sends the current indices out
 * through OnEditGuildBadge, and UpdateBadge is how new values come back in. The create button is
 * usable only while both text fields reach their minimum lengths, and UpdateCreateButton re-checks
 * this after each text change, on Show and on Enable.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class CreateGuildView : MonoBehaviour
    {
        /// <summary>
        /// Minimum character counts checked by UpdateCreateButton; text is measured as typed with
        /// no trimming, so spaces count toward the length.
        /// </summary>
        private const int GUILD_NAME_MIN_LENGTH = 3;
        private const int GUILD_DESCRIPTION_MIN_LENGTH = 3;

        [SerializeField] private TMP_InputField nameInputField;
        [SerializeField] private GuildBadgeView badgeView;
        [SerializeField] private Button editBadgeButton;
        [SerializeField] private TMP_InputField descriptionInputField;
        [SerializeField] private Button switchOpenButton0;
        [SerializeField] private TextMeshProUGUI textOpen;
        [SerializeField] private Button switchOpenButton1;
        [SerializeField] private Button decreaseMinimumRankButton;
        [SerializeField] private TextMeshProUGUI textMinimumRank;
        [SerializeField] private Button increaseMinimumRankButton;
        [SerializeField] private TextMeshProUGUI textCreateButtonPrice;
        [SerializeField] private Color32 textCreateButtonColor;
        [SerializeField] private Button createButton;

        [SerializeField] private TextMeshProUGUI textHeaderLabel;
        [SerializeField] private TextMeshProUGUI textNameLabel;
        [SerializeField] private TextMeshProUGUI textNameInputFieldPlaceholderLabel;
        [SerializeField] private TextMeshProUGUI textBadgeLabel;
        [SerializeField] private TextMeshProUGUI textEditBadgeButtonLabel;
        [SerializeField] private TextMeshProUGUI textDescriptionLabel;
        [SerializeField] private TextMeshProUGUI textDescriptionInputFieldPlaceholderLabel;
        [SerializeField] private TextMeshProUGUI textOpenLabel;
        [SerializeField] private TextMeshProUGUI textMinimumRankLabel;
        [SerializeField] private TextMeshProUGUI textCreateButtonLabel;

        /// <summary>
        /// Both events carry the badge as five indices, in the same order as the badge fields
        /// below.
        /// </summary>
        public delegate void OnEditGuildBadgeEventHandler(int badgeBackground, int badgeForeground, int badgeBackgroundDye0,
            int badgeBackgroundDye1, int badgeForegroundDye);
        public event OnEditGuildBadgeEventHandler OnEditGuildBadge;
        public delegate void OnCreateEventHandler(string name, string description, bool open, int minimumRank, int badgeBackground,
            int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye);
        public event OnCreateEventHandler OnCreate;

        /// <summary>
        /// Choices held between Init and OnCreate; Init puts each one back to its default, so a
        /// reopened form does not keep the choices made earlier.
        /// </summary>
        private bool open = true;
        private int minimumRank = StaticModelUtils.GetBaseRank();
        private int badgeBackground;
        private int badgeForeground;
        private int badgeBackgroundDye0;
        private int badgeBackgroundDye1;
        private int badgeForegroundDye;

        /// <summary>
        /// Must run before the form is used; besides resetting state, it passes true as the badge
        /// view's last argument, the flag EditGuildBadgeView names forceUpdate.
        /// </summary>
        public void Init()
        {
            this.open = true;
            this.textOpen.SetLocale("guild_open");
            this.minimumRank = StaticModelUtils.GetBaseRank();
            this.badgeBackground = 0;
            this.badgeForeground = 0;
            this.badgeBackgroundDye0 = 0;
            this.badgeBackgroundDye1 = 0;
            this.badgeForegroundDye = 0;
            this.nameInputField.text = string.Empty;
            this.badgeView.Init(this.badgeBackground, this.badgeForeground, this.badgeBackgroundDye0, this.badgeBackgroundDye1, this.badgeForegroundDye, true);
            this.descriptionInputField.text = string.Empty;
            this.textMinimumRank.text = this.minimumRank.ToString();
            // The price is passed as a locale parameter so that the localized string places the
            // number itself.
            this.textCreateButtonPrice.SetLocale("create_guild_price", false,
                new object[] { new LocaleParam(GuildPanelController.GuildCreationPrice.ToString()) });
            // The price text takes textCreateButtonColor only when the user's soft currency is
            // below the price, e.g. a price of 500 with 300 soft currency; the create button's
            // state still depends on text length alone.
            if (GuildPanelController.GuildCreationPrice > Global.User.SoftCurrency)
            {
                this.textCreateButtonPrice.color = this.textCreateButtonColor;
            }
            // Both fields were just emptied, so this leaves the create button off until each
            // reaches three characters.
            this.UpdateCreateButton();
            this.textHeaderLabel.SetLocale("create_guild_header");
            this.textNameLabel.SetLocale("create_guild_name");
            this.textNameInputFieldPlaceholderLabel.SetLocale("text_input_placeholder");
            this.textBadgeLabel.SetLocale("create_guild_badge");
            this.textEditBadgeButtonLabel.SetLocale("create_guild_edit_badge");
            this.textDescriptionLabel.SetLocale("create_guild_description");
            this.textDescriptionInputFieldPlaceholderLabel.SetLocale("text_input_placeholder");
            this.textOpenLabel.SetLocale("create_guild_open");
            this.textMinimumRankLabel.SetLocale("create_guild_minimum_rank");
            this.textCreateButtonLabel.SetLocale("create_guild_create");
        }

        /// <summary>
        /// Stores badge indices supplied from outside and redraws the badge; the badge view call
        /// leaves out the last argument that Init passes as true.
        /// </summary>
        public void UpdateBadge(int badgeBackground, int badgeForeground, int badgeBackgroundDye0,
            int badgeBackgroundDye1, int badgeForegroundDye)
        {
            this.badgeBackground = badgeBackground;
            this.badgeForeground = badgeForeground;
            this.badgeBackgroundDye0 = badgeBackgroundDye0;
            this.badgeBackgroundDye1 = badgeBackgroundDye1;
            this.badgeForegroundDye = badgeForegroundDye;
            this.badgeView.Init(badgeBackground, badgeForeground, badgeBackgroundDye0, badgeBackgroundDye1, badgeForegroundDye);
        }

        /// <summary>
        /// Locks every input, including the create button; Enable re-applies the length check after
        /// unlocking.
        /// </summary>
        public void Disable()
        {
            this.nameInputField.interactable = false;
            this.editBadgeButton.interactable = false;
            this.descriptionInputField.interactable = false;
            this.switchOpenButton0.interactable = false;
            this.switchOpenButton1.interactable = false;
            this.decreaseMinimumRankButton.interactable = false;
            this.increaseMinimumRankButton.interactable = false;
            this.createButton.interactable = false;
        }

        public void Enable()
        {
            this.nameInputField.interactable = true;
            this.editBadgeButton.interactable = true;
            this.descriptionInputField.interactable = true;
            this.switchOpenButton0.interactable = true;
            this.switchOpenButton1.interactable = true;
            this.decreaseMinimumRankButton.interactable = true;
            this.increaseMinimumRankButton.interactable = true;
            this.createButton.interactable = true;
            // Without this call, Enable would leave the create button on even if the name or
            // description is still shorter than three characters.
            this.UpdateCreateButton();
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
            // Re-evaluates the create button each time the form appears, so its state matches the
            // current field text whatever was set before.
            this.UpdateCreateButton();
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        private void UpdateCreateButton()
        {
            // Both fields must meet their minimum: a name of "abc" with a description of "ab"
            // gives 3 >= 3 true and 2 >= 3 false, so the button stays off.
            this.createButton.interactable =
                this.nameInputField.text.Length >= GUILD_NAME_MIN_LENGTH && this.descriptionInputField.text.Length >= GUILD_DESCRIPTION_MIN_LENGTH;
        }
        
        #region UI Actions

        public void OnNameInputFieldValueChanged(string value)
        {
            this.UpdateCreateButton();
        }

        /// <summary>
        /// Passes the current badge so an editor can start from it; this view's badge changes only
        /// when UpdateBadge is called.
        /// </summary>
        public void OnEditBadgeButtonClick()
        {
            this.OnEditGuildBadge?.Invoke(this.badgeBackground, this.badgeForeground, this.badgeBackgroundDye0,
                this.badgeBackgroundDye1, this.badgeForegroundDye);
        }

        public void OnDescriptionInputFieldValueChanged(string value)
        {
            this.UpdateCreateButton();
        }

        /// <summary>
        /// Flips between open and closed and swaps the localized label to match; the flag goes out
        /// with OnCreate.
        /// </summary>
        public void OnSwitchOpenButtonClick()
        {
            this.open = !this.open;
            this.textOpen.SetLocale(this.open ? "guild_open" : "guild_closed");
        }

        /// <summary>
        /// Raises the stored rank number by one and wraps to GetTopRank once it passes GetBaseRank,
        /// so the value cycles within that range; with a top rank of 1 and a base rank of 5, for
        /// example, 5 becomes 6 and then 1.
        /// </summary>
        public void OnDecreaseMinimumRankButtonClick()
        {
            this.minimumRank++;
            if (this.minimumRank > StaticModelUtils.GetBaseRank())
            {
                this.minimumRank = StaticModelUtils.GetTopRank();
            }
            this.textMinimumRank.text = this.minimumRank.ToString();
        }

        /// <summary>
        /// Lowers the number by one and wraps back to GetBaseRank once it drops below GetTopRank;
        /// with the same 1 and 5, 1 becomes 0 and then 5.
        /// </summary>
        public void OnIncreaseMinimumRankButtonClick()
        {
            this.minimumRank--;
            if (this.minimumRank < StaticModelUtils.GetTopRank())
            {
                this.minimumRank = StaticModelUtils.GetBaseRank();
            }
            this.textMinimumRank.text = this.minimumRank.ToString();
        }

        /// <summary>
        /// Sends the raw field text and the current choices; no length or currency check is done
        /// here, and the button's interactable state is the only guard.
        /// </summary>
        public void OnCreateButtonClick()
        {
            this.OnCreate?.Invoke(this.nameInputField.text, this.descriptionInputField.text, this.open, this.minimumRank,
                this.badgeBackground, this.badgeForeground, this.badgeBackgroundDye0, this.badgeBackgroundDye1, this.badgeForegroundDye);
        }
        #endregion
    }
}
