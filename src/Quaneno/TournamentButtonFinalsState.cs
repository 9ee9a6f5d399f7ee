/*
 * Shows the finals stage on the tournament button. Before the final stage starts it counts down to
 * it; after that it shows either live or finished. Awake subscribes SetTimerState to the
 * one-second tick and builds a looping color tween for the live icon, which stays hidden until the
 * finals go live. Activate stores the data through the base class, resets to the inactive
 * background and refreshes the display at once.
 */
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class TournamentButtonFinalsState : TournamentButtonBaseState
	{
		[SerializeField]
		private GameObject activeBackground;
		[SerializeField]
		private GameObject inactiveBackground;
		[SerializeField]
		private TMPro.TextMeshProUGUI timeRemainingText;
		[SerializeField]
		private TMPro.TextMeshProUGUI finalsTitleText;
		[SerializeField]
		private Image liveIcon;

		private GoTween alphaTween0;
		
		private void Awake()
		{
			TimeManager.Instance.OnOneSecondTick += SetTimerState;

			Color color = Color.white;
			
			// Goes to white and back in a ping-pong loop with no end, ignoring time scale, after a
			// 0.25 second delay.
			var tc0 = new GoTweenConfig();
			tc0.colorProp( "color", color );	// non-relative absolute value to transition to
			tc0.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate );
			tc0.setEaseType( GoEaseType.QuadInOut );
			tc0.setDelay( 0.25f );
			tc0.setIterations( -1, GoLoopType.PingPong );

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
				var timeSpanToSemis = data.GetFinalStageStartUTCTime - DateUtils.GetUTCNowWithServerOffset();
				var timeSpanToEnd = data.EndUtcDateTime - DateUtils.GetUTCNowWithServerOffset();

				// A negative span means the final stage has begun. The end time then picks
				// finished or live.
				if (timeSpanToSemis.TotalSeconds < 0)
				{
					finalsTitleText.SetLocale("tournament_finals");
					
					if (timeSpanToEnd.TotalSeconds < 0)
					{
						timeRemainingText.SetLocale("tournament_finished");
					}
					else
					{
						timeRemainingText.SetLocale("tournament_live");
						// Nothing here turns the active background off again; only Activate does.
						activeBackground.SetActive(true);
						ShowLiveIcon();
					}
				}
				else
				{
					finalsTitleText.SetLocale("tournament_finals_in");
					// Above one hour the countdown uses ToShortFormat(2), otherwise
					// ToShortFormat(0).
					timeRemainingText.text =  $"{(timeSpanToSemis.TotalSeconds > 3600 ? timeSpanToSemis.ToShortFormat(2) : timeSpanToSemis.ToShortFormat(0))}";
				}
			}
		}
		
		private void ShowLiveIcon()
		{
			// Starts the tween only on the first show, so repeated ticks while live do not restart
			// it.
			if (!liveIcon.gameObject.activeSelf)
			{
				liveIcon.gameObject.SetActive(true);
				alphaTween0.play();
			}
		}
		
		private void OnDestroy()
		{
			TimeManager.Instance.OnOneSecondTick -= SetTimerState;
		}
	}
}
