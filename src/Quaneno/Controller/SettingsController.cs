/*
 * Runs the settings screen. Activate shows the view, sets its two sliders from the current
 * background and effects channel volumes, subscribes a handler to each view event and registers a
 * back-button callback with the value 2. Slider moves change live volume and store it at once.
 * Link buttons open localised addresses, and the feedback button builds a mailto link that carries
 * system info. Deactivate removes the same subscriptions, so the two lists must stay paired or
 * handlers would stack across activations.
 */
using Zenject;
using Pellabex.Audio;
using Pellabex.UI;
using UnityEngine;
using System.Text;

namespace Pellabex.Quaneno.Controller
{
	public class SettingsController : ControllerBase<SettingsView>
	{
		[Inject]
		private ChangeViewCommand changeViewCommand;
		
		public override void Activate(object passthroughData, bool force)
		{
            view.Show();

            // Only Background0 seeds the music slider; OnMusicSliderChanged always writes
            // Background0 and Background1 together, so either one reflects the slider.
            view.InitSliders(AudioManager.GetAudioChannelVolume(AudioChannelType.Background0), AudioManager.GetAudioChannelVolume(AudioChannelType.Effects));

			// Register to the view events.
			view.CloseClick += OnCloseRequest;
			view.FeedbackClick += OnFeedbackClick;
			view.CommunityClick += OnCommunityClick;
			view.DiscordClick += OnDiscordClick;
			view.MusicSliderChanged += OnMusicSliderChanged;
			view.SFXSliderChanged += OnSFXSliderChanged;
			view.SwitchLanguageClick += OnLanguageSwitched;
			view.CrateSlotsWarningClick += OnCrateSlotsWarningClicked;

			// Register this view with the back button manager.
			BackButtonManager.Register(OnBackButton, 2);
		}


		private void OnBackButton()
		{
			view.Close();
		}


		private void OnCloseRequest(SettingsView source)
		{
			view.Close();
		}


        private void OnFeedbackClick(SettingsView source)
        {
            SendEmail();
        }


    private void OnCommunityClick(SettingsView source)
    {
      Application.OpenURL(LocalisationManager.GetLocale("community_url"));
    }

        private void OnDiscordClick(SettingsView source)
        {
            Application.OpenURL(LocalisationManager.GetLocale("discord_url"));
        }

    private void SendEmail()
    {
      // Builds "mailto:address?subject=...&body=..."; the subject and body are escaped, and the
      // address is added as it is.
      StringBuilder sb = new StringBuilder()
      .Append("mailto:").Append(LocalisationManager.GetLocale("feedback_email_address"))
      .Append("?subject=").Append(MakeURLFriendly(LocalisationManager.GetLocale("feedback_email_subject")))
      .Append("&body=").Append(MakeURLFriendly("\n\n\n\n\n" + Utils.SystemInfoSerialiser.CsvSerialised));
      Application.OpenURL(sb.ToString());
    }

    private string MakeURLFriendly(string url)
    {
      return WWW.EscapeURL(url).Replace("+","%20");        
    }


        

        private void OnMusicSliderChanged(float value)
        {
            // Each channel is set live and then saved as a PlayerPref, so the volume is applied
            // now and kept after a restart.
            AudioManager.SetAudioChannelVolume(AudioChannelType.Background0, value);
            AudioManager.SetAudioChannelVolumePlayerPref(AudioChannelType.Background0, value);
            AudioManager.SetAudioChannelVolume(AudioChannelType.Background1, value);
            AudioManager.SetAudioChannelVolumePlayerPref(AudioChannelType.Background1, value);
        }


        private void OnSFXSliderChanged(float value)
        {
            AudioManager.SetAudioChannelVolume(AudioChannelType.Effects, value);
            AudioManager.SetAudioChannelVolumePlayerPref(AudioChannelType.Effects, value);
        }


        private void OnLanguageSwitched()
        {
            changeViewCommand.Execute(ViewType.SwitchLanguage, true);
        }


		private void OnCrateSlotsWarningClicked()
		{
			// This toggles the stored flag. Only a stored 1 counts as on; a missing key reads as 0
			// and so becomes 1.
			bool state = PlayerPrefs.GetInt("crateWarning") == 1;
			if (state)
			{
				PlayerPrefs.SetInt("crateWarning", 0);
			}
			else
			{
				PlayerPrefs.SetInt("crateWarning", 1);
			}
			// Runs after the write so the button shows the flag's new value.
			view.SetCrateSlotsButton ();
		}


		public override void Deactivate(bool force)
		{
            // Unregister to the view events.
            view.CloseClick -= OnCloseRequest;
            view.FeedbackClick -= OnFeedbackClick;
            view.CommunityClick -= OnCommunityClick;
            view.DiscordClick -= OnDiscordClick;
            view.MusicSliderChanged -= OnMusicSliderChanged;
            view.SFXSliderChanged -= OnSFXSliderChanged;
            view.SwitchLanguageClick -= OnLanguageSwitched;
            view.CrateSlotsWarningClick -= OnCrateSlotsWarningClicked;

            // Unregister this view with the back button manager.
            BackButtonManager.Unregister(OnBackButton);
		}
	}
}
