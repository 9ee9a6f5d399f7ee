/*
 * Lets the user pick a guild badge by stepping through five lists of badge static models:
 * backgrounds, foregrounds, two background colors and a foreground color. Init sorts every
 * SMGuildBadge model into those lists by its Type string and takes the five starting indices. Each
 * index is a position in its list, not a model id. Each previous or next handler moves one index
 * with wrap-around, redraws the preview badge and refreshes that part's sprite or color and its
 * label. Nothing leaves the view until OnDoneButtonClick raises OnDone with the five indices.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Assets;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class EditGuildBadgeView : MonoBehaviour
    {
        [SerializeField] private GuildBadgeView badgeView;
        [SerializeField] private Image background;
        [SerializeField] private Button previousBackgroundButton;
        [SerializeField] private Button nextBackgroundButton;
        [SerializeField] private TextMeshProUGUI textBackground;
        [SerializeField] private Image foreground;
        [SerializeField] private Button previousForegroundButton;
        [SerializeField] private Button nextForegroundButton;
        [SerializeField] private TextMeshProUGUI textForeground;
        [SerializeField] private Image backgroundPrimaryColor;
        [SerializeField] private Button previousBackgroundPrimaryColorButton;
        [SerializeField] private Button nextBackgroundPrimaryColorButton;
        [SerializeField] private TextMeshProUGUI textBackgroundPrimaryColor;
        [SerializeField] private Image backgroundSecondaryColor;
        [SerializeField] private Button previousBackgroundSecondaryColorButton;
        [SerializeField] private Button nextBackgroundSecondaryColorButton;
        [SerializeField] private TextMeshProUGUI textBackgroundSecondaryColor;
        [SerializeField] private Image foregroundColor;
        [SerializeField] private Button previousForegroundColorButton;
        [SerializeField] private Button nextForegroundColorButton;
        [SerializeField] private TextMeshProUGUI textForegroundColor;
        [SerializeField] private Button doneButton;

        [SerializeField] private TextMeshProUGUI textHeaderLabel;
        [SerializeField] private TextMeshProUGUI textBackgroundLabel;
        [SerializeField] private TextMeshProUGUI textForegroundLabel;
        [SerializeField] private TextMeshProUGUI textBackgroundPrimaryColorLabel;
        [SerializeField] private TextMeshProUGUI textBackgroundSecondaryColorLabel;
        [SerializeField] private TextMeshProUGUI textForegroundColorLabel;
        [SerializeField] private TextMeshProUGUI textDoneButtonLabel;

        public delegate void OnDoneEventHandler(int badgeBackground, int badgeForeground, int badgeBackgroundDye0,
            int badgeBackgroundDye1, int badgeForegroundDye);
        public event OnDoneEventHandler OnDone;

        /// <summary>
        /// The current choice, stored as positions into the matching lists below. Every Update
        /// method indexes its list directly, so each value must lie between zero and that list's
        /// count minus one, or the List indexer throws.
        /// </summary>
        private int badgeBackground;
        private int badgeForeground;
        private int badgeBackgroundDye0;
        private int badgeBackgroundDye1;
        private int badgeForegroundDye;

        /// <summary>
        /// Init fills these in the order staticModels.Values yields its items, so an index names
        /// whichever model sat at that position when the lists were built.
        /// </summary>
        private List<SMGuildBadge> backgrounds = new List<SMGuildBadge>();
        private List<SMGuildBadge> foregrounds = new List<SMGuildBadge>();
        private List<SMGuildBadge> backgroundPrimaryColors = new List<SMGuildBadge>();
        private List<SMGuildBadge> backgroundSecondaryColors = new List<SMGuildBadge>();
        private List<SMGuildBadge> foregroundColors = new List<SMGuildBadge>();

        /// <summary>
        /// Must run before any click handler. With empty lists even a next click resets to index 0,
        /// and the indexer then throws.
        /// </summary>
        public void Init(int badgeBackground, int badgeForeground, int badgeBackgroundDye0,
            int badgeBackgroundDye1, int badgeForegroundDye)
        {
            // Cleared first so that a second Init does not append every model again, which would
            // double the counts the wrap-around checks against.
            this.backgrounds.Clear();
            this.foregrounds.Clear();
            this.backgroundPrimaryColors.Clear();
            this.backgroundSecondaryColors.Clear();
            this.foregroundColors.Clear();
            var staticModels = StaticModelManager.GetStaticModel<SMGuildBadge>();
            foreach (var staticModel in staticModels.Values)
            {
                // Models whose Type matches none of these five strings are left out of every list.
                switch (staticModel.Type)
                {
                    case "background":
                        this.backgrounds.Add(staticModel);
                        break;
                    case "foreground":
                        this.foregrounds.Add(staticModel);
                        break;
                    case "backgroundPrimaryColor":
                        this.backgroundPrimaryColors.Add(staticModel);
                        break;
                    case "backgroundSecondaryColor":
                        this.backgroundSecondaryColors.Add(staticModel);
                        break;
                    case "foregroundColor":
                        this.foregroundColors.Add(staticModel);
                        break;
                }
            }
            this.badgeBackground = badgeBackground;
            this.badgeForeground = badgeForeground;
            this.badgeBackgroundDye0 = badgeBackgroundDye0;
            this.badgeBackgroundDye1 = badgeBackgroundDye1;
            this.badgeForegroundDye = badgeForegroundDye;
            // The preview gets true as its last argument here, while the click handlers leave it
            // at its default. The five part refreshes touch separate properties, so their order
            // does not matter: UpdateBackground sets the background image's sprite and
            // UpdateBackgroundPrimaryColor sets its color.
            this.UpdateBadgeView(true);
            this.UpdateBackground();
            this.UpdateBackgroundPrimaryColor();
            this.UpdateBackgroundSecondaryColor();
            this.UpdateForeground();
            this.UpdateForegroundColor();
            this.textHeaderLabel.SetLocale("edit_guild_badge_header");
            this.textBackgroundLabel.SetLocale("edit_guild_badge_background");
            this.textForegroundLabel.SetLocale("edit_guild_badge_foreground");
            this.textBackgroundPrimaryColorLabel.SetLocale("edit_guild_badge_background_primary_color");
            this.textBackgroundSecondaryColorLabel.SetLocale("edit_guild_badge_background_secondary_color");
            this.textForegroundColorLabel.SetLocale("edit_guild_badge_foreground_color");
            this.textDoneButtonLabel.SetLocale("edit_guild_badge_done");
        }

        /// <summary>
        /// Copies the five stored indices into the preview badge and hands forceUpdate through
        /// unchanged.
        /// </summary>
        private void UpdateBadgeView(bool forceUpdate = false)
        {
            this.badgeView.Init(this.badgeBackground, this.badgeForeground, this.badgeBackgroundDye0,
                this.badgeBackgroundDye1, this.badgeForegroundDye, forceUpdate);
        }

        private void UpdateBackground()
        {
            // Looks the model up by position; it supplies both the sprite asset id and the locale
            // key for the caption.
            var staticModel = this.backgrounds[this.badgeBackground];
            this.background.sprite = AssetManager.GetUnityAsset<Sprite>(staticModel.Asset.Id);
            this.textBackground.SetLocale(staticModel.Name.Id);
        }

        private void UpdateBackgroundPrimaryColor()
        {
            // The primary color tints both the background sample image and the primary color
            // swatch, converted from the model's Color array by ColorUtils.FromArray.
            var staticModel = this.backgroundPrimaryColors[this.badgeBackgroundDye0];
            this.background.color = ColorUtils.FromArray(staticModel.Color);
            this.backgroundPrimaryColor.color = ColorUtils.FromArray(staticModel.Color);
            this.textBackgroundPrimaryColor.SetLocale(staticModel.Name.Id);
        }

        private void UpdateBackgroundSecondaryColor()
        {
            // The secondary color tints only its own swatch; the background sample image is not
            // changed by it.
            var staticModel = this.backgroundSecondaryColors[this.badgeBackgroundDye1];
            this.backgroundSecondaryColor.color = ColorUtils.FromArray(staticModel.Color);
            this.textBackgroundSecondaryColor.SetLocale(staticModel.Name.Id);
        }

        private void UpdateForeground()
        {
            var staticModel = this.foregrounds[this.badgeForeground];
            this.foreground.sprite = AssetManager.GetUnityAsset<Sprite>(staticModel.Asset.Id);
            this.textForeground.SetLocale(staticModel.Name.Id);
        }

        private void UpdateForegroundColor()
        {
            // Follows the primary color pattern: it tints both the foreground sample image and its
            // own swatch.
            var staticModel = this.foregroundColors[this.badgeForegroundDye];
            this.foreground.color = ColorUtils.FromArray(staticModel.Color);
            this.foregroundColor.color = ColorUtils.FromArray(staticModel.Color);
            this.textForegroundColor.SetLocale(staticModel.Name.Id);
        }

        #region UI Actions

        /// <summary>
        /// Steps back with wrap-around: with 4 backgrounds, index 0 becomes -1 and then 3. Only the
        /// preview and the background part are refreshed; the other samples keep their state.
        /// </summary>
        public void OnPreviousBackgroundButtonClick()
        {
            this.badgeBackground--;
            if (this.badgeBackground < 0)
            {
                this.badgeBackground = this.backgrounds.Count - 1;
            }
            this.UpdateBadgeView();
            this.UpdateBackground();
        }

        /// <summary>
        /// Steps forward with wrap-around: with 4 backgrounds, index 3 becomes 4, which is not
        /// below the count, so it returns to 0.
        /// </summary>
        public void OnNextBackgroundButtonClick()
        {
            this.badgeBackground++;
            if (this.badgeBackground >= this.backgrounds.Count)
            {
                this.badgeBackground = 0;
            }
            this.UpdateBadgeView();
            this.UpdateBackground();
        }

        /// <summary>
        /// The foreground and color handlers below apply the same wrap rule to their own list, each
        /// refreshing only the preview and its own part.
        /// </summary>
        public void OnPreviousForegroundButtonClick()
        {
            this.badgeForeground--;
            if (this.badgeForeground < 0)
            {
                this.badgeForeground = this.foregrounds.Count - 1;
            }
            this.UpdateBadgeView();
            this.UpdateForeground();
        }

        public void OnNextForegroundButtonClick()
        {
            this.badgeForeground++;
            if (this.badgeForeground >= this.foregrounds.Count)
            {
                this.badgeForeground = 0;
            }
            this.UpdateBadgeView();
            this.UpdateForeground();
        }
        public void OnPreviousBackgroundPrimaryColorButtonClick()
        {
            this.badgeBackgroundDye0--;
            if (this.badgeBackgroundDye0 < 0)
            {
                this.badgeBackgroundDye0 = this.backgroundPrimaryColors.Count - 1;
            }
            this.UpdateBadgeView();
            this.UpdateBackgroundPrimaryColor();
        }

        public void OnNextBackgroundPrimaryColorButtonClick()
        {
            this.badgeBackgroundDye0++;
            if (this.badgeBackgroundDye0 >= this.backgroundPrimaryColors.Count)
            {
                this.badgeBackgroundDye0 = 0;
            }
            this.UpdateBadgeView();
            this.UpdateBackgroundPrimaryColor();
        }

        /// <summary>
        /// Apart from the preview, only the secondary swatch and its label change, since
        /// UpdateBackgroundSecondaryColor touches nothing else.
        /// </summary>
        public void OnPreviousBackgroundSecondaryColorButtonClick()
        {
            this.badgeBackgroundDye1--;
            if (this.badgeBackgroundDye1 < 0)
            {
                this.badgeBackgroundDye1 = this.backgroundSecondaryColors.Count - 1;
            }
            this.UpdateBadgeView();
            this.UpdateBackgroundSecondaryColor();
        }

        public void OnNextBackgroundSecondaryColorButtonClick()
        {
            this.badgeBackgroundDye1++;
            if (this.badgeBackgroundDye1 >= this.backgroundSecondaryColors.Count)
            {
                this.badgeBackgroundDye1 = 0;
            }
            this.UpdateBadgeView();
            this.UpdateBackgroundSecondaryColor();
        }

        public void OnPreviousForegroundColorButtonClick()
        {
            this.badgeForegroundDye--;
            if (this.badgeForegroundDye < 0)
            {
                this.badgeForegroundDye = this.foregroundColors.Count - 1;
            }
            this.UpdateBadgeView();
            this.UpdateForegroundColor();
        }

        public void OnNextForegroundColorButtonClick()
        {
            this.badgeForegroundDye++;
            if (this.badgeForegroundDye >= this.foregroundColors.Count)
            {
                this.badgeForegroundDye = 0;
            }
            this.UpdateBadgeView();
            this.UpdateForegroundColor();
        }

        /// <summary>
        /// The values sent are positions in this view's lists, not model ids.
        /// </summary>
        public void OnDoneButtonClick()
        {
            this.OnDone?.Invoke(this.badgeBackground, this.badgeForeground, this.badgeBackgroundDye0,
                this.badgeBackgroundDye1, this.badgeForegroundDye);
        }

        #endregion

        /// <summary>
        /// Locks all eleven step and done buttons. Unlike CreateGuildView's Enable, Enable here
        /// applies no further check after unlocking.
        /// </summary>
        public void Disable()
        {
            this.previousBackgroundButton.interactable = false;
            this.nextBackgroundButton.interactable = false;
            this.previousForegroundButton.interactable = false;
            this.nextForegroundButton.interactable = false;
            this.previousBackgroundPrimaryColorButton.interactable = false;
            this.nextBackgroundPrimaryColorButton.interactable = false;
            this.previousBackgroundSecondaryColorButton.interactable = false;
            this.nextBackgroundSecondaryColorButton.interactable = false;
            this.previousForegroundColorButton.interactable = false;
            this.nextForegroundColorButton.interactable = false;
            this.doneButton.interactable = false;
        }

        public void Enable()
        {
            this.previousBackgroundButton.interactable = true;
            this.nextBackgroundButton.interactable = true;
            this.previousForegroundButton.interactable = true;
            this.nextForegroundButton.interactable = true;
            this.previousBackgroundPrimaryColorButton.interactable = true;
            this.nextBackgroundPrimaryColorButton.interactable = true;
            this.previousBackgroundSecondaryColorButton.interactable = true;
            this.nextBackgroundSecondaryColorButton.interactable = true;
            this.previousForegroundColorButton.interactable = true;
            this.nextForegroundColorButton.interactable = true;
            this.doneButton.interactable = true;
        }

        public void Show()
        {
            // Shows the view without rebuilding the lists or the state; Init is the step that
            // loads them.
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
