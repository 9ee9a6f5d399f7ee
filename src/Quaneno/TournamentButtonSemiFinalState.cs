/*
 * Shows the semi-final stage on the tournament button. It works like the finals state but measures
 * against the semi-final start and the final start. Before the semi-finals it shows a countdown to
 * them; after that it shows finished once the finals have begun, and live before then. Awake
 * subscribes to the one-second tick and builds the live icon's looping color tween. Activate
 * stores the data, resets to the inactive background and refreshes the display.
 */
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class TournamentButtonSemiFinalState : TournamentButtonBaseState
	{
		[SerializeField]
		private GameObject activeBackground;
		[SerializeField]
		private GameObject inactiveBackground;
		[SerializeField]
		private TMPro.TextMeshProUGUI timeRemainingText;
		[SerializeField]
		private TMPro.TextMeshProUGUI semiFinalTitleText;
		[SerializeField]
		private Image liveIcon;

		private GoTween alphaTween0;
		
		private void Awake()
		{
			TimeManager.Instance.OnOneSecondTick += SetTimerState;

			Color color = Color.white;
			
			var tc0 = new GoTweenConfig();
			tc0.colorProp( "color", color );	// non-relative absolute value to transition to
			tc0.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate );
			tc0.setEaseType( GoEaseType.QuadInOut );
			tc0.setDelay( 0.25f );
			tc0.setIterations( -1, GoLoopType.PingPong );

			// The tween is created here but the icon stays hidden. ShowLiveIcon plays it the first
			// time the stage is live.
			alphaTween0 = Go.to( liveIcon, .5f, tc0 );
			liveIcon.gameObject.SetActive(false);
		}

		public override void Activate(TournamentData data)
		{
			base.Activate(data);
			inactiveBackground.gameObject.SetActive(true);
			activeBackground.gameObject.SetActive(false);
			SetTimerState();
		}
		
		public void SetTimerState()
		{
			if (data != null)
			{
				var timeSpanToSemis = data.GetSemiFinalStageStartUTCTime - DateUtils.GetUTCNowWithServerOffset();
				var timeSpanToFinals = data.GetFinalStageStartUTCTime - DateUtils.GetUTCNowWithServerOffset();
			
				if (timeSpanToSemis.TotalSeconds < 0)
				{
					semiFinalTitleText.SetLocale("tournament_semis");
					// "Finished" for this stage means the final stage has started.
					if (timeSpanToFinals.TotalSeconds < 0)
					{
						timeRemainingText.SetLocale("tournament_finished");
					}
					else
					{
						ShowLiveIcon();
						activeBackground.SetActive(true);
						timeRemainingText.SetLocale("tournament_live");
					}
				}
				else
				{
					semiFinalTitleText.SetLocale("tournament_semis_in");
					// Above one hour the countdown uses ToShortFormat(2), otherwise
					// ToShortFormat(0).
					timeRemainingText.text =  $"{(timeSpanToSemis.TotalSeconds > 3600 ? timeSpanToSemis.ToShortFormat(2) : timeSpanToSemis.ToShortFormat(0))}";
				}
			}
		}
		
		private void ShowLiveIcon()
		{
			if (!liveIcon.gameObject.activeSelf)
			{
				liveIcon.gameObject.SetActive(true);
				alphaTween0.play();
			}
		}

		private void OnDestroy()
		{
			// Destroys the looping tween so it does not keep running after this object is gone.
			if (alphaTween0 != null)
			{
				alphaTween0.destroy();
				alphaTween0 = null;
			}

			TimeManager.Instance.OnOneSecondTick -= SetTimerState;
		}	
	}
}
