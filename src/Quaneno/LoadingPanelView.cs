/*
 * Drives the loading screen during bootstrap and, when no user is stored yet, the intro video.
 * Start registers this as the static Instance, subscribes to BootstrapManager progress events,
 * shows the version and fits the background; it then either plays the video or unloads the player.
 * Progress events map each bootstrap stage to a fixed fill fraction, tween the logo slider to it
 * and print the percentage, while sub-progress events show downloaded kilobytes. OnDestroy
 * unsubscribes and clears Instance. The video ends either by finishing or by being skipped; both
 * unload the player and raise IntroVideoComplete.
 */
using Pellabex.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class LoadingPanelView : MonoBehaviour
    {
        [SerializeField] private Slider logoFill;
        [SerializeField] private GameObject loadingBar;
        [SerializeField] private TextMeshProUGUI loadingText;
		[SerializeField] private TextMeshProUGUI loadingSecondaryText;
        [SerializeField] private Image loadingBackground;
		[SerializeField] private TextMeshProUGUI versionText;
        [SerializeField] private LoadingTipView loadingTipView;
	
        [SerializeField] private MediaPlayerCtrl mediaPlayerCtrl;
        [SerializeField] private Button skipButton;
        
		public delegate void IntroVideoCompleteEventHandler(object source);
		public event IntroVideoCompleteEventHandler IntroVideoComplete;
		
		public static LoadingPanelView Instance { get; private set; }
		
		public bool IsVideoPlaying { get; private set; }

		bool bootstrapComplete = false;
		
        void Start()
        {
	        Instance = this;
	        
			BootstrapManager.OnProgress += OnBootstrapManagerOnProgress;
			BootstrapManager.OnSubProgress += OnBootstrapManagerOnSubProgress;

            versionText.text = "v" + Application.version;

			SizeLoadingImages();

			// make sure skip button is disabled by default
			skipButton.gameObject.SetActive(false);
			
			if (!PlayerPrefManager.HasUser)
			{
				PlayVideo();
			}
			else
			{
				mediaPlayerCtrl.gameObject.SetActive(false);
				mediaPlayerCtrl.UnLoad();
			}
		}
		
		void SizeLoadingImages()
		{
			// Scales the background so its width matches the canvas reference width while keeping
			// its aspect; a reference width of 1080 and a 540×960 rect give ratio 2 and a
			// 1080×1920 size.
			Vector2 refRes = GetComponentInParent<CanvasScaler>().referenceResolution;
			float ratioBg = refRes.x / loadingBackground.rectTransform.rect.width;
			float heightBg = loadingBackground.rectTransform.rect.height * ratioBg;
			loadingBackground.rectTransform.sizeDelta = new Vector2(refRes.x, heightBg);
		}

		public void DisableLoadingTextView() 
		{
			loadingText.gameObject.SetActive(false);
		}

		public void EnableLoadingTextView() 
		{
			loadingText.gameObject.SetActive(true);
		}

		public void SetInitialLoadText() 
		{
			loadingText.text = "0%";
		}
		
		void OnBootstrapManagerOnProgress(BootstrapProgress progressType, int current, int total)
		{
			// Stages not listed in the switch leave the fill at 1.
			var value = 1.0f;
			
			switch (progressType)
			{
				case BootstrapProgress.Config:
					value = 0.5f;
					break;
				
				case BootstrapProgress.StaticModel:
					value = 0.55f;
					break;
				
				case BootstrapProgress.Tactics:
					value = 0.65f;
					ShowTips();
					break;

				case BootstrapProgress.Assets:
					// The asset stage fills from 0.8 to 0.97 by fraction done; 5 of 10 assets
					// gives 0.8 + 0.085 = 0.885, shown as 88%.
					value = 0.8f + (0.17f * (float)current/(float)total);
					break;
				case BootstrapProgress.Network:
					value = 0.98f;
					break;
				
				case BootstrapProgress.Platform:
					value = 1.0f;
					break;
			}

			// Any running fill tween is killed first so the new 0.25 s tween starts from the
			// slider's current value instead of competing with the previous one.
			Go.killAllTweensWithTarget(logoFill);
			var config = new GoTweenConfig().floatProp("value", value);
			var tween = Go.to(logoFill, 0.25f, config);
			
			loadingText.text = string.Format("{0}{1}", Mathf.FloorToInt(value * 100), "%");
            loadingSecondaryText.text = string.Empty;
        }

        void OnBootstrapManagerOnSubProgress(BootstrapProgress progressType, int current, int total, long lCurrent, long lTotal)
		{
            // Byte counts are divided by 1024 and rounded up; nothing is shown while current is 0.
            loadingSecondaryText.text = current > 0 ? string.Format("{0}kb / {1}kb", Mathf.CeilToInt(lCurrent / 1024f), Mathf.CeilToInt(lTotal / 1024f)) : string.Empty;
        }

		void ShowTips()
		{
			loadingTipView.LoadLoadingTips();
			loadingTipView.gameObject.SetActive(true);
		}

		public void HideLoadingBar()
		{
			loadingBar.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			BootstrapManager.OnProgress -= OnBootstrapManagerOnProgress;
			BootstrapManager.OnSubProgress -= OnBootstrapManagerOnSubProgress;

			Instance = null;
		}

		public void OnSkipButtonClick()
		{
			skipButton.gameObject.SetActive(false);
			mediaPlayerCtrl.Stop();
			// Skipping goes through the normal end path, so IntroVideoComplete fires the same way
			// as when the video finishes.
			OnVideoEnd();
		}

		public void PlayVideo()
		{
			// play video
			mediaPlayerCtrl.OnEnd += OnVideoEnd;
			mediaPlayerCtrl.OnVideoError += OnVideoError;
			mediaPlayerCtrl.Play();
		
			// hide skip button
			skipButton.gameObject.SetActive(false);
			IsVideoPlaying = true;
		}
		
		void OnVideoError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorcode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorcodeextra)
		{
			Debug.LogError(string.Format("[LoadingPanelView:VideoError] {0} {1}", errorcode, errorcodeextra));
		}
		
		void OnVideoEnd()
		{
			// unsub from events
			mediaPlayerCtrl.OnEnd -= OnVideoEnd;
			
			// disable media UI, unloaded, and hide buttonr
			mediaPlayerCtrl.gameObject.SetActive(false);
			mediaPlayerCtrl.UnLoad();
			skipButton.gameObject.SetActive(false);
			IsVideoPlaying = false;

			if (IntroVideoComplete != null) IntroVideoComplete(this);
		}
		
		public void ShowSkipButton()
		{
			// make skip button visible
			skipButton.gameObject.SetActive(true);
		}
    }
}
