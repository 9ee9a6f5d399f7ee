/*
 * Picks which of three stage views the tournament button shows, and re-checks every second.
 * Initialize (with tournament data) and ShowQualifiers (with a start date) both run a check at
 * once and then subscribe to the one-second tick. Each check hides all three stage views and
 * initializes or activates the chosen one, so that view is refreshed on every tick. When the stage
 * logic has no data, the CheckForTournamentData event is raised.
 */
using System;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class TournamentButtonView : MonoBehaviour {

		public delegate void TournamentButtonClickEventHandler();
		public delegate void CheckForTournamentEventHandler();
		
		public event CheckForTournamentEventHandler CheckForTournamentData;
		public event TournamentButtonClickEventHandler TournamentButtonClick;
		
		[SerializeField]
		private TournamentButtonQualifierState tournamentButtonQualifierState;
		[SerializeField]
		private TournamentButtonSemiFinalState tournamentButtonSemiFinalState;
		[SerializeField]
		private TournamentButtonFinalsState tournamentButtonFinalsState;
		
		private DateTime tournamentStartDate;
		private TournamentData data;
		private State state;

		private enum State
		{
			Qualifiers,
			SemiFinals,
			Finals
		}
		
		public void Initialize(TournamentData data)
		{
			this.data = data;
			
			CheckForQualifierStateChange();
			// Removing the handler before adding it keeps one subscription, even after repeated
			// calls to Initialize or ShowQualifiers.
			TimeManager.Instance.OnOneSecondTick -= CheckForQualifierStateChange;
			TimeManager.Instance.OnOneSecondTick += CheckForQualifierStateChange;
		}
		
		public void ShowQualifiers(DateTime tournamentStartDate)
		{
			this.tournamentStartDate = tournamentStartDate;
			
			CheckForQualifierStateChange();
			TimeManager.Instance.OnOneSecondTick -= CheckForQualifierStateChange;
			TimeManager.Instance.OnOneSecondTick += CheckForQualifierStateChange;
		}
		
		public void CheckForQualifierStateChange()
		{
			var timeSpanToSemis = tournamentStartDate.ToUniversalTime() - DateUtils.GetUTCNowWithServerOffset();
			
			// If ShowQualifiers was never called, tournamentStartDate is the default DateTime,
			// which is far in the past, so the check goes straight to the stage logic.
			if (timeSpanToSemis.TotalSeconds <= 0)
			{
				CheckForTournamentStateChange();
			}
			else
			{
				ChangeState(State.Qualifiers);
			}
		}
		
		private void CheckForTournamentStateChange()
		{
			if (data != null)
			{
				var timeSpanToSemis = data.GetSemiFinalStageStartUTCTime - DateUtils.GetUTCNowWithServerOffset();

				// SemiFinals covers both the time before the semi-finals and the semi-finals
				// themselves. Finals is chosen once the final stage has started or the semi-finals
				// have ended, whichever comes first.
				if (timeSpanToSemis.TotalSeconds <= 0)
				{
					var timeSpanToFinals = data.GetFinalStageStartUTCTime - DateUtils.GetUTCNowWithServerOffset();
					var timeSpanSemiToEnd = data.GetSemiFinalsEndUTCTime - DateUtils.GetUTCNowWithServerOffset();

					if (timeSpanToFinals.TotalSeconds <= 0 || timeSpanSemiToEnd.TotalSeconds <= 0)
					{
						ChangeState(State.Finals);
					}
					else
					{
						ChangeState(State.SemiFinals);
					}
				}
				else
				{
					ChangeState(State.SemiFinals);
				}
			}
			else
			{
				// With no data the current view is left unchanged, and listeners are asked to
				// supply data.
				if (CheckForTournamentData != null)
					CheckForTournamentData();
			}
		}

		private void ChangeState(State state)
		{
			this.state = state;
			
			if(tournamentButtonQualifierState != null)
				tournamentButtonQualifierState.Hide();
			
			if(tournamentButtonSemiFinalState != null)
				tournamentButtonSemiFinalState.Hide();
			
			if(tournamentButtonFinalsState != null)
				tournamentButtonFinalsState.Hide();

			// The view for the new state is shown again even if the state has not changed, which
			// re-runs its Init or Activate.
			switch (state)
			{
				case State.Qualifiers:
					if(tournamentButtonQualifierState != null)
						tournamentButtonQualifierState.Init(tournamentStartDate);
					break;
				case State.SemiFinals:
					if(tournamentButtonSemiFinalState != null)
						tournamentButtonSemiFinalState.Activate(data);
					break;
				case State.Finals:
					if(tournamentButtonFinalsState != null)
						tournamentButtonFinalsState.Activate(data);
					break;
				default:
					break;
			}
		}

		public void OnTournamentButtonClick()
		{
			if (TournamentButtonClick != null)
			{
				TournamentButtonClick();
			}
		}
	}
}
