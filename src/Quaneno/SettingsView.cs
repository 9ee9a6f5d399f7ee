/*
 * Builds the settings popup: on activation it fills every label with localised text, shows the
 * player's public ID and the app version, picks the flag sprite for the current language and shows
 * the crate-warning toggle state read from PlayerPrefs. Slider moves and button clicks are not
 * handled here; each one is raised as an event for a controller to act on. InitSliders must be
 * called to set the starting volumes and hook the sliders, and Deactivate undoes both the slider
 * hooks and the language subscription that Activate adds. The nested Factory creates the view and
 * hands it to the injected popup container.
 */
using Pellabex.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class SettingsView : ViewBase
    {
        public delegate void CloseClickEventHandler(SettingsView source);

        public delegate void CommunityClickEventHandler(SettingsView source);

        public delegate void CrateSlotsWarningClickEventHandler();

        public delegate void DiscordClickEventHandler(SettingsView source);

        public delegate void FeedbackClickEventHandler(SettingsView source);

        public delegate void MusicSliderChangedEventHandler(float value);

        public delegate void SFXSliderChangedEventHandler(float value);

        public delegate void SwitchLanguageClickEventHandler();

        [SerializeField] private Transform languageFlag;

        [SerializeField] private Slider musicSlider;

        [SerializeField] private Slider sfxSlider;

        [SerializeField] private TextMeshProUGUI settingsTitle;

        [SerializeField] private TextMeshProUGUI musicLabel;

        [SerializeField] private TextMeshProUGUI sfxLabel;

        [SerializeField] private TextMeshProUGUI communityButtonLabel;

        [SerializeField] private TextMeshProUGUI feedbackButtonLabel;

        [SerializeField] private TextMeshProUGUI discordButtonLabel;

        [SerializeField] private TextMeshProUGUI publicIdTitle;

        [SerializeField] private TextMeshProUGUI publicId;

        [SerializeField] private TextMeshProUGUI versionText;

        [SerializeField] private TextMeshProUGUI currentLanguageLabel;

        [SerializeField] private TextMeshProUGUI crateSlotsWarningLabel;

        [SerializeField] private GameObject crateButtonOn;

        [SerializeField] private TextMeshProUGUI crateButtonLabelOn;

        [SerializeField] private GameObject crateButtonOff;

        [SerializeField] private TextMeshProUGUI crateButtonLabelOff;

        public override ViewType ViewType
        {
            get { return ViewType.Settings; }
        }

        public event CloseClickEventHandler CloseClick;
        public event CommunityClickEventHandler CommunityClick;
        public event FeedbackClickEventHandler FeedbackClick;
        public event DiscordClickEventHandler DiscordClick;
        public event MusicSliderChangedEventHandler MusicSliderChanged;
        public event SFXSliderChangedEventHandler SFXSliderChanged;
        public event SwitchLanguageClickEventHandler SwitchLanguageClick;
        public event CrateSlotsWarningClickEventHandler CrateSlotsWarningClick;

        public override void Activate()
        {
            this.settingsTitle.SetLocale("settings_label", true);
            this.musicLabel.SetLocale("music_label", true);
            this.sfxLabel.SetLocale("sfx_label", true);
            this.communityButtonLabel.SetLocale("community_label", false);
            this.feedbackButtonLabel.SetLocale("feedback_label", false);
            this.discordButtonLabel.SetLocale("discord_label", false);
            this.crateSlotsWarningLabel.SetLocale("crate_slots_full_settings", true);
            this.crateButtonLabelOn.SetLocale("on_label", true);
            this.crateButtonLabelOff.SetLocale("off_label", true);
            this.publicIdTitle.SetLocale("public_id_label", true);
            this.publicId.text = Global.User.PublicID;
            this.versionText.text = "v" + Application.version;
            this.currentLanguageLabel.SetLocale("current_language_label", true);
            // Each call adds one subscription, so Activate must be balanced by Deactivate;
            // activating twice in a row would run SetLanguageFlag twice on each language switch.
            LocalisationManager.OnLanguageSwitched += this.OnLanguageSwitched;
            this.SetLanguageFlag();
            this.SetCrateSlotsButton();
        }

        /// <summary>
        /// Sets the starting values before adding listeners, so these assignments do not raise
        /// MusicSliderChanged or SFXSliderChanged. Calling this twice without Deactivate in between
        /// adds a second listener and each slider move would then fire its event twice.
        /// </summary>
        public void InitSliders(float musicVolume, float sfxVolume)
        {
            this.musicSlider.value = musicVolume;
            this.sfxSlider.value = sfxVolume;
            // The listener ignores the value it receives and the raiser reads musicSlider.value
            // instead, which holds the same number at that point.
            this.musicSlider.onValueChanged.AddListener(delegate (float a) { this.OnMusicSliderValueChanged(); });
            this.sfxSlider.onValueChanged.AddListener(delegate (float a) { this.OnSFXSliderValueChanged(); });
        }

        private void OnLanguageSwitched()
        {
            this.SetLanguageFlag();
        }

        /// <summary>
        /// Looks the sprite up by the current language code, so a code of "en" loads
        /// "Textures/Flags/flag_en" from a Resources folder.
        /// </summary>
        private void SetLanguageFlag()
        {
            // GetComponent reads the Image on languageFlag itself, not on its children, so the
            // Image must sit on that exact object.
            Image componentInChildren = this.languageFlag.transform.GetComponent<Image>();
            Sprite sprite = Resources.Load<Sprite>("Textures/Flags/flag_" + LocalisationManager.CurrentLanguageCode);

            // When no sprite is found the flag keeps whatever sprite it showed before and only a
            // warning is logged.
            if (sprite != null)
                componentInChildren.sprite = sprite;
            else
                Debug.LogWarning("Texture Textures/Flags/flag_" + LocalisationManager.CurrentLanguageCode + " does not exist");
        }

        /// <summary>
        /// Public so callers can refresh the toggle after changing the stored setting.
        /// </summary>
        public void SetCrateSlotsButton()
        {
            // A missing key counts as on; once the key exists only a stored 1 means on, so 0 or
            // any other number shows the off button.
            bool enabled = true;

            if (PlayerPrefs.HasKey("crateWarning"))
                enabled = PlayerPrefs.GetInt("crateWarning") == 1;

            // Exactly one of the two buttons is active at any time.
            this.crateButtonOn.SetActive(enabled);
            this.crateButtonOff.SetActive(!enabled);
        }

        private void OnMusicSliderValueChanged()
        {
            // The null check skips the call when no handler is subscribed; the same pattern guards
            // every raiser below.
            if (this.MusicSliderChanged != null)
                this.MusicSliderChanged(this.musicSlider.value);
        }

        private void OnSFXSliderValueChanged()
        {
            if (this.SFXSliderChanged != null)
                this.SFXSliderChanged(this.sfxSlider.value);
        }

        public void OnCommunityClick()
        {
            if (this.CommunityClick != null)
                this.CommunityClick(this);
        }

        public void OnFeedbackClick()
        {
            if (this.FeedbackClick != null)
                this.FeedbackClick(this);
        }

        public void OnDiscordClick()
        {
            if (this.DiscordClick != null)
                this.DiscordClick(this);
        }

        public void OnCloseClick()
        {
            if (this.CloseClick != null)
                this.CloseClick(this);
        }

        public void OnSwitchLanguageClick()
        {
            if (this.SwitchLanguageClick != null)
                this.SwitchLanguageClick();
        }

        public void OnCrateSlotsWarningClick()
        {
            if (this.CrateSlotsWarningClick != null)
                this.CrateSlotsWarningClick();
        }

        public override void Deactivate()
        {
            // RemoveAllListeners clears only listeners added from script, such as those added in
            // InitSliders; listeners set up in the Unity inspector stay.
            this.musicSlider.onValueChanged.RemoveAllListeners();
            this.sfxSlider.onValueChanged.RemoveAllListeners();
            LocalisationManager.OnLanguageSwitched -= this.OnLanguageSwitched;
        }

        public void Close()
        {
            // Destroys the whole popup object, so the view cannot be shown again after this.
            Destroy(this.gameObject);
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }
        public class Factory : Zenject.GameObjectFactory<SettingsView>, IViewFactory
        {
            /// <summary>
            /// The id "PopupLayer" selects which bound IViewContainer Zenject injects here.
            /// </summary>
            [Zenject.Inject("PopupLayer")]
            private IViewContainer parent;

            /// <summary>
            /// Registers the new view with the popup container right after creation, so both Create
            /// and Build place it in that layer.
            /// </summary>
            public override SettingsView Create()
            {
                SettingsView view = base.Create();
                parent.SetActiveView(view);

                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }
    }
}
