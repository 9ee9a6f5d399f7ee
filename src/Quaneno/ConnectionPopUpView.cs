/*
 * Reacts to game and fight client events from the static NetworkManager, subscribing in Start and
 * unsubscribing in OnDestroy. A ping over threshold starts a countdown read from config, and one
 * bad-connection icon shows while it runs. The fight client's connection state decides between the
 * small and large icon, and a fight connect or disconnect swaps the icon while the countdown runs.
 * A game client disconnect shows its popup and the disable overlay until a GameInit message hides
 * both. Command errors produce a localised popup only for commands listed in
 * CLIENT_COMMAND_ERROR_MAP.
 */
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// Listens to the static NetworkManager events. It shows a bad-connection icon for a configured
    /// time, the disconnect popups, command error popups, and the maintenance popup and web view
    /// that the server pushes.
    /// </summary>
    public class ConnectionPopUpView : MonoBehaviour
    {
        [SerializeField]
        private Image badConnectionImage = default(Image);

        [SerializeField]
        private Image smallBadConnectionImage = default(Image);

        [SerializeField]
        private GameObject gameDisconnectPopUp = default(GameObject);

        [SerializeField]
        private GameObject fightDisconnectPopUp = default(GameObject);
        
        [Inject]
        private PopupFactory popupFactory;

        /// <summary>
        /// Seconds left on the bad-connection countdown; zero or below means the countdown is idle.
        /// </summary>
        private float badConnectionUITimer;
        /// <summary>
        /// Set by a fight client connect and cleared by its disconnect; true selects the small
        /// icon.
        /// </summary>
        private bool useSmallIcon;

        private void Start ()
        { 
            // The events are static, so these handlers stay attached after the object is gone
            // unless OnDestroy removes them.
            NetworkManager.OnGameClientConnect += NetworkManagerOnGameClientConnect;
            NetworkManager.OnFightClientConnect += NetworkManagerOnFightClientConnect;
            NetworkManager.OnGameClientDisconnect += NetworkManagerOnGameClientDisconnect;
            NetworkManager.OnFightClientDisconnect += NetworkManagerOnFightClientDisconnect;
            NetworkManager.OnGameClientPingOverThreshold += NetworkManagerOnPingOverThreshold;
            NetworkManager.OnFightClientPingOverThreshold += NetworkManagerOnFightPingOverThreshold;
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnFightClientErrorMessage += NetworkManagerOnFightClientErrorMessage;
        }

        private void Update()
        {
            if (badConnectionUITimer > 0)
			{
                // Unscaled time keeps the countdown in real seconds even when the time scale is
                // changed or set to zero.
                badConnectionUITimer -= Time.unscaledDeltaTime;
				// The icons are hidden once, on the frame the timer crosses zero.
				if (badConnectionUITimer <= 0)
				{
					HideBadConnectionUI();
				}
			}
        }

        private void NetworkManagerOnFightClientConnect(bool isreconnection)
        {
            useSmallIcon = true;

            // An icon already on screen is swapped to the small one at once; otherwise only the
            // flag changes.
            if (badConnectionUITimer > 0)
            {
                ShowSmallBadConnectionIcon();
            }
        }

        private void NetworkManagerOnFightClientDisconnect()
        {
            // Without the fight connection the large icon is used, and a running countdown
            // switches to it now.
            useSmallIcon = false;

            if (badConnectionUITimer > 0)
            {
                ShowLargeBadConnectionIcon();
            }
        }

        private void NetworkManagerOnGameClientConnect(bool isReconnect)
        {
            
        }

        /// <summary>
        /// The popup and overlay stay until a GameInit message arrives.
        /// </summary>
        private void NetworkManagerOnGameClientDisconnect()
        {
            ShowGameClientDisconnectPopUp();
            ViewUtils.Instance.ShowDisableOverlay();            
        }

        private void NetworkManagerOnPingOverThreshold()
        {
            ShowBadConnectionUI();
        }

        private void NetworkManagerOnFightPingOverThreshold()
        {
            ShowBadConnectionUI();
        }

        private void ShowGameClientDisconnectPopUp()
        {
            gameDisconnectPopUp.SetActive(true);
        }

        public void HideGameClientDisconnectPopUp()
        {
            gameDisconnectPopUp.SetActive(false);
        }

        public void ShowFightClientDisconnectPopUp()
        {
            fightDisconnectPopUp.SetActive(true);
        }

        public void HideFightClientDisconnectPopUp()
        {
            fightDisconnectPopUp.SetActive(false);
        }

        private void ShowBadConnectionUI()
        {
            // Before the tutorial is complete, a high ping shows nothing and leaves the timer
            // untouched.
            if (!Global.TutorialComplete)
            {
                return;
            }

            // Each call restarts the countdown, so repeated high pings keep the icon up. With a
            // duration of 3, a second ping after 2 seconds gives 3 more seconds.
            badConnectionUITimer = ConfigManager.GetConfig<float>("bad_connection_popup_duration");

            if (useSmallIcon)
            {
                ShowSmallBadConnectionIcon();
            }
            else
            {
                ShowLargeBadConnectionIcon();
            }            
        }

        private void HideBadConnectionUI()
        {
            // Both icons are hidden, whichever one was showing.
            smallBadConnectionImage.gameObject.SetActive(false);
            badConnectionImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each show method turns the other icon off, so at most one is visible.
        /// </summary>
        private void ShowLargeBadConnectionIcon()
        {
            badConnectionImage.gameObject.SetActive(true);
            smallBadConnectionImage.gameObject.SetActive(false);
        }

        private void ShowSmallBadConnectionIcon()
        {
            badConnectionImage.gameObject.SetActive(false);
            smallBadConnectionImage.gameObject.SetActive(true);
        }

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data)
        {
            if(command == ServerCommand.GameInit)
            {
                HideGameClientDisconnectPopUp();
                ViewUtils.Instance.HideDisableOverlay();
            }
            else if (command == ServerCommand.Maintenance)
            {
                // Shows the maintenance popup through the injected factory.
                popupFactory.CreatePopup(new MaintenancePopupView.Data());
            }
            else if (command == ServerCommand.WebView)
            {
                // A page to load by its url, or else the content to show as it is.
                WebViewMessage message = (WebViewMessage)data;
                if (string.IsNullOrEmpty(message.url)) ViewUtils.ShowWebViewWithContent(message.content, message.offset);
                else ViewUtils.ShowWebViewWithUrl(message.url, message.offset);
            }
        }

        private void NetworkManagerOnFightClientMessage(ServerCommand command, object data)
        {
        }

        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            // A command missing from the map shows no popup.
            if (NetworkManager.CLIENT_COMMAND_ERROR_MAP.ContainsKey(command))
            {
                // Title, message and button text are all localised. The message key comes from the
                // map entry for the failed command.
                popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data
                (
                    LocalisationManager.GetLocale("command_error_title"),
                    LocalisationManager.GetLocale(NetworkManager.CLIENT_COMMAND_ERROR_MAP[command]),
                    LocalisationManager.GetLocale("ok"), null,
                    string.Empty, null, true
                ));
            }
        }

        private void NetworkManagerOnFightClientErrorMessage(ServerError error, ClientCommand command)
        {
            // Same popup as for game client errors, for commands that failed on the fight client.
            if (NetworkManager.CLIENT_COMMAND_ERROR_MAP.ContainsKey(command))
            {
                popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data
                (
                    LocalisationManager.GetLocale("command_error_title"),
                    LocalisationManager.GetLocale(NetworkManager.CLIENT_COMMAND_ERROR_MAP[command]),
                    LocalisationManager.GetLocale("ok"), null,
                    string.Empty, null, true
                ));
            }
        }

		private void OnDestroy()
		{
		    // Removes exactly the handlers added in Start.
		    NetworkManager.OnGameClientConnect -= NetworkManagerOnGameClientConnect;
		    NetworkManager.OnFightClientConnect -= NetworkManagerOnFightClientConnect;
		    NetworkManager.OnGameClientDisconnect -= NetworkManagerOnGameClientDisconnect;
		    NetworkManager.OnFightClientDisconnect -= NetworkManagerOnFightClientDisconnect;
		    NetworkManager.OnGameClientPingOverThreshold -= NetworkManagerOnPingOverThreshold;
		    NetworkManager.OnFightClientPingOverThreshold -= NetworkManagerOnFightPingOverThreshold;
		    NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
		    NetworkManager.OnFightClientMessage -= NetworkManagerOnFightClientMessage;
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnFightClientErrorMessage -= NetworkManagerOnFightClientErrorMessage;
		}
    }
}
