/*
 * Collects a user name, sends it to the server and closes itself once the server acknowledges it.
 * Start localizes the texts, turns the accept button off and subscribes to NetworkManager's static
 * events, which OnDestroy unsubscribes. The accept button stays on only while the name has at
 * least three characters. Clicking it disables input and sends the name. An Ack for SetUserName
 * writes the name into Global.User and its fighter, destroys the panel and dispatches
 * ON_USER_NAME_SELECTED. An error for SetUserName enables input again.
 */
using Pellabex.DLS;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Pellabex.Quaneno {
	// Login Panel class
	public class LoginPanelView : MonoBehaviour {

		// MonoBehaviour's Editor fields

		[SerializeField]
		private TextMeshProUGUI panelTitle;

		[SerializeField]
		private Button acceptButton;

		[SerializeField]
		private TMP_InputField userNameInputField;

        [SerializeField]
        private TextMeshProUGUI placeholderText;

		// Const data

		private const int MIN_USER_NAME_LENGTH = 3;

		// MonoBehaviour's methods

		private void Start() {

            panelTitle.SetLocale("login_title", false);
            placeholderText.SetLocale("enter_your_name", false);
            acceptButton.interactable = false;
			// The events are static and outlive this panel, so these handlers must be removed in
			// OnDestroy.
			NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
			NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;

		}

		// Public methods

		public void Disable() {
			acceptButton.interactable = false;
			userNameInputField.interactable = false;
		}

		public void Enable() {
			// For example, "ab" has length 2, so the button stays off, and "abc" turns it on.
			acceptButton.interactable = userNameInputField.text.Length >= MIN_USER_NAME_LENGTH;
			userNameInputField.interactable = true;
		}

		public void Reset() {
			// With the text cleared, Enable leaves the accept button off until a long enough name
			// is typed.
			userNameInputField.text = string.Empty;
			Enable();
		}

		// UI Control Events

		public void UserNameInputFieldValueChanged() {
            acceptButton.interactable = userNameInputField.text.Length >= MIN_USER_NAME_LENGTH;
		}

		public void UserNameInputFieldEndEdit() {
		}

		public void AcceptButtonClick() {

            if (userNameInputField.text.Length >= MIN_USER_NAME_LENGTH) {
                // Input is locked before sending, so no second request can go out while the reply
                // is pending.
                Disable();
				NetworkManager.SendSetUserNameMessage(userNameInputField.text);
			}

		}

		private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null) {

			if (command == ServerCommand.Ack) {
				if ((data as AckMessage).command == ClientCommand.SetUserName) {
                    // The name is read from the field at ack time, and it still matches what was
                    // sent because input has been locked since the send.
                    Global.User.Name = userNameInputField.text;
                    Global.User.Fighter.Name = userNameInputField.text;
					// Destroy takes effect at the end of the frame, so the dispatch below still
					// runs, and OnDestroy then unsubscribes.
					Destroy(gameObject);
					DLSManager.DispatchEvent("ON_USER_NAME_SELECTED", null);
				}
			}
		}

		private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command) {
			if (command == ClientCommand.SetUserName) {
				// Enable checks the name length again, so the accept button comes back on only for
				// a long enough name.
				Enable();
			}
		}

		public void OnDestroy() {
			NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
			NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
		}
	}
}
