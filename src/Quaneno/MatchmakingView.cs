/*
 * Drives the matchmaking screen: its Factory builds the view and makes it the active view of the
 * container injected as "UpperLayer", Activate fills the header and cancel label from locale keys,
 * and the cancel click is re-raised as OnCancelButtonPressed. SetForfeitTime records the
 * opponent's forfeit time and clears the forfeited flag that HandleForfeit sets before raising
 * OnOpponentForfeited.
 */
using System;
using Pellabex.Extensions;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class MatchmakingView : ViewBase
    {
        public delegate void CancelButtonPressedEventHandler();
		public event CancelButtonPressedEventHandler OnCancelButtonPressed;
        public delegate void OpponentForfeitEventHandler();
		public event OpponentForfeitEventHandler OnOpponentForfeited;

		private DateTime? forfeitTime;
		private string forfeitTimeText;
		private bool forfeited;
		
		[SerializeField]
		private TextMeshProUGUI searchHeader;
		[SerializeField]
		private TextMeshProUGUI cancelButtonText;

        public class Factory : GameObjectFactory<MatchmakingView>, IViewFactory
        {
            [Inject(Id = "UpperLayer")]
            private IViewContainer parent;

			public override MatchmakingView Create()
			{
                MatchmakingView view = base.Create();
                parent.SetActiveView(view);
                return view;
            }

			/// <summary>
			/// IViewFactory entry point; returns the same registered view as Create.
			/// </summary>
			public IView Build()
			{
				return Create();
			}
        }

        public override void Activate(){
			base.Activate();
		
			searchHeader.SetLocale("searching_header");
			cancelButtonText.SetLocale("cancel");
		}

        public void OnCancelButtonClick()
        {
			// The guard is needed because invoking an event with no subscribers would throw
			// NullReferenceException.
			if(OnCancelButtonPressed!=null)
				OnCancelButtonPressed();
        }

        private void HandleForfeit()
        {
			forfeited = true;
			if(OnOpponentForfeited!=null)
				OnOpponentForfeited();
        }

        public override ViewType ViewType
        {
            get
            {
                return ViewType.Matchmaking;
            }
        }

		public void SetForfeitTime(DateTime forfeitTime){
			this.forfeitTime = forfeitTime;
			forfeited = false;
		}
   	}
}
