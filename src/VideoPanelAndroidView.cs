/*
 * Android panel with video buttons that closes itself by destroying its GameObject. The YouTube
 * button checks camera and audio-recording permissions and requests both if either is missing.
 * Whether permissions are granted, denied or already held, that path ends by closing the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Utils;
using Pellabex.Quaneno.Controller;

public class VideoPanelAndroidView : MonoBehaviour {

	[SerializeField] private Button closeButton;
	[SerializeField] private Button youtubeButton;
	[SerializeField] private Button twitchButton;
	[SerializeField] private Button facebookButton;

	void Start () {

		// Paired with Unregister in OnDestroy so the handler never outlives this panel.
		BackButtonManager.Register(OnBackButton, 2);

	}

	void Update () {
	
	}

	void OnBackButton()
	{
		// The back button closes the panel only while the close button is interactable, so Disable
		// also blocks back.
		if (closeButton.interactable)
		{
			Close();
		}
	}

	void Disable()
	{
		closeButton.interactable = false;
		youtubeButton.interactable = false;
		twitchButton.interactable = false;
		facebookButton.interactable = false;
	}

	void Enable()
	{
		closeButton.interactable = true;
		youtubeButton.interactable = true;
		twitchButton.interactable = true;
		facebookButton.interactable = true;
	}

	public void OnCloseButtonClick()
	{
		Close();
	}

	public void OnYoutubeButtonClick()
	{
		if (PlatformUtils.CheckPermission("android.permission.CAMERA") == false ||
			PlatformUtils.CheckPermission("android.permission.RECORD_AUDIO") == false)
		{
			PlatformUtils.RequestPermissions(new string[] { "android.permission.CAMERA", "android.permission.RECORD_AUDIO" }, OnRequestPermissions);
		}
		else
		{
			Close();
		}
	}

	void OnRequestPermissions(string[] permissions, bool[] permissionGranted)
	{
		// A denied permission closes the panel at once; if all are granted, it closes after the
		// loop.
		for (int i = 0; i < permissions.Length; i++)
		{
			if (permissionGranted[i] == false)
			{
				Close();
				return;
			}
		}
		Close();
	}


	public void OnTwitchButtonClick()
	{

	}

	public void OnFacebookButtonClick()
	{

	}

	void Close()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		BackButtonManager.Unregister(OnBackButton);
	}

}
