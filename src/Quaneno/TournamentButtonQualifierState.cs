/*
 * Counts down to the qualifiers on the tournament button. Init stores the start date, sets the
 * title, shows the time once and activates the object. After that, the one-second tick subscribed
 * in Awake keeps refreshing it.
 */
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

namespace Pellabex.Quaneno
{
	public class TournamentButtonQualifierState : TournamentButtonBaseState
	{
		[SerializeField]
		private TMPro.TextMeshProUGUI timeRemainingText;
		[SerializeField]
		private TMPro.TextMeshProUGUI qualifierTitleText;

		private DateTime tournamentStartDate;
		
		private void Awake()
		{
			TimeManager.Instance.OnOneSecondTick += SetTimerState;
		}

		public void Init(DateTime tournamentStartDate)
		{
			this.tournamentStartDate = tournamentStartDate;
			qualifierTitleText.SetLocale("tournament_qualifiers_in");
			SetTimerState();
			gameObject.SetActive(true);
		}
		
		public void SetTimerState()
		{
			var timeSpanToSemis = tournamentStartDate.ToUniversalTime() - DateUtils.GetUTCNowWithServerOffset();
				
			// After the start time passes, the text is left as it was. TournamentButtonView
			// switches state at that point.
			if (timeSpanToSemis.TotalSeconds >= 0)
			{
				timeRemainingText.text =  $"{(timeSpanToSemis.TotalSeconds > 3600 ? timeSpanToSemis.ToShortFormat(2) : timeSpanToSemis.ToShortFormat(0))}";
			}
		}
		
		private void OnDestroy()
		{
			TimeManager.Instance.OnOneSecondTick -= SetTimerState;
		}
	}
}
