using UnityEngine;
using UnityEngine.UI;
using Pellabex.Quaneno.Installers;
using System;
using Zenject;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// View Panel iOS video overlay.
	/// </summary>
	public class VideoPanelIOSView : MonoBehaviour
	{
		/// <summary>
		/// Close button reference.
		/// </summary>
		[SerializeField]
		private Button closeButton;

		/// <summary>
		/// Broadcast button reference.
		/// </summary>
		[SerializeField]
		private Button broadcastButton;

		/// <summary>
		/// Record button reference.
		/// </summary>
		[SerializeField]
		private Button recordButton;

		/// <summary>
		/// Microphone toogle button reference.
		/// </summary>
		[SerializeField]
		private Toggle microphoneToogle;

		/// <summary>
		/// Camera toogle button reference.
		/// </summary>
		[SerializeField]
		private Toggle cameraToogle;

		/// <summary>
		/// The popup factory.
		/// </summary>
		[Inject]
		private PopupFactory popupFactory;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
			// Fields marked [Inject] are filled here rather than by the container, so popupFactory
			// is null until this line has run.
			GlobalCompositionHelper.Inject(this);
			// The toggles start from the shared static state in VideoButton, so each new panel
			// shows the last chosen microphone and camera settings.
			microphoneToogle.isOn = VideoButton.microphoneEnabled;
			cameraToogle.isOn = VideoButton.cameraEnabled;
			// Each registration is paired with the Unregister in OnDestroy, so a destroyed panel
			// leaves no back-key handler behind.
			BackButtonManager.Register(OnBackButton, 2);
		}

		/// <summary>
		/// Raises the back button event.
		/// </summary>
		void OnBackButton()
		{
			// While Disable has made the buttons non-interactive, the back key is ignored, so it
			// closes the panel only when the close button could.
			if (closeButton.interactable)
			{
				Close();
			}
		}

		/// <summary>
		/// Disable buttons.
		/// </summary>
		private void Disable()
		{
			closeButton.interactable = false;
			broadcastButton.interactable = false;
			recordButton.interactable = false;
		}

		/// <summary>
		/// Enable buttons.
		/// </summary>
		private void Enable()
		{
			closeButton.interactable = true;
			broadcastButton.interactable = true;
			recordButton.interactable = true;
		}

		/// <summary>
		/// Raises the panel click event.
		/// </summary>
		public void OnPanelButtonClick()
		{
			Close();
		}

		/// <summary>
		/// Raises the close button click event.
		/// </summary>
		public void OnCloseButtonClick()
		{
			Close();
		}

		/// <summary>
		/// Raises the broadcast click event.
		/// </summary>
		public void OnBroadcastButtonClick()
		{
			// The broadcast check is a substring match on the OS string, taking either the "iPhone
			// OS 10" or "iOS 10" form; any other version gets the error popup.
			if (SystemInfo.operatingSystem.IndexOf("iPhone OS 10") != -1 ||
				SystemInfo.operatingSystem.IndexOf("iOS 10") != -1)
			{
			}
			else
			{
				popupFactory.CreatePopup<ErrorPopupView.Data>(
					new ErrorPopupView.Data(
						title: "video_broadcast_popup_header", 
						body: "broadcast_unsupported", 
						acceptButtonLabel: "ok"
					)
				);
			}
			// The panel closes on every path, including after the error popup is shown.
			Close();
		}

		/// <summary>
		/// Raises the record click event.
		/// </summary>
		public void OnRecordButtonClick()
		{
			Close();
		}

		/// <summary>
		/// Raises the microphone state update event.
		/// </summary>
		public void OnMicrophoneToogleValueChanged(bool isOn)
		{
			// This reads the toggle instead of isOn; both hold the new value when Unity raises the
			// event.
			VideoButton.microphoneEnabled = microphoneToogle.isOn;
		}

		/// <summary>
		/// Raises the camera state update event.
		/// </summary>
		public void OnCameraToogleValueChanged(bool isOn)
		{
			VideoButton.cameraEnabled = cameraToogle.isOn;
		}

		/// <summary>
		/// Close modal window.
		/// </summary>
		private void Close()
		{
			// Destroying the whole object is the only way the panel closes, and it triggers
			// OnDestroy.
			Destroy(gameObject);
		}

		/// <summary>
		/// Raises destroy event.
		/// </summary>
		void OnDestroy()
		{
			BackButtonManager.Unregister(OnBackButton);
		}
	}
}
