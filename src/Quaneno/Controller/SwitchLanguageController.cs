/*
 * Runs the language picker view: activation shows the view and hooks its close, language-selection
 * and back-button handlers, and deactivation unhooks all three. Picking a language key switches
 * the active locale to that key's index, saves the same index as the player's language preference,
 * and then closes the view.
 */
using Pellabex.UI;
using Zenject;

namespace Pellabex.Quaneno.Controller
{
	public class SwitchLanguageController : ControllerBase<SwitchLanguageView>
	{
		[Inject]
		ChangeViewCommand changeViewCommand;

		public SwitchLanguageController()
		{
		}

		public override void Activate( object passthroughData, bool force )
		{
			view.Show();
			view.CloseClick += OnCloseRequest;
			view.SelectedLanguage += OnSelectedLanguage;

			BackButtonManager.Register( OnBackButton, 3 );
		}

		public void OnSelectedLanguage( string languageKey )
		{
			LocalisationManager.SwitchLanguage( LocalisationManager.GetLocaleIndex( languageKey ), false );
			PlayerPrefManager.Language = LocalisationManager.GetLocaleIndex( languageKey );
			view.Close();
		}

		public void OnCloseRequest()
		{
			view.Close();
		}

		public void OnBackButton()
		{
			view.Close();
		}

		public override void Deactivate( bool force )
		{
			view.CloseClick -= OnCloseRequest;
			view.SelectedLanguage -= OnSelectedLanguage;

			BackButtonManager.Unregister( OnBackButton );
		}
	}
}
