/*
 * Shows the waiting lobby before a tournament fight: a header, both user names, a chat view and a
 * clock counting down to the fight's match end on the server-offset clock. InitializeAll sets the
 * target time that the clock reads. The nested Factory creates the view and makes it the active
 * view of the upper-layer container.
 */
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using System;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class TournamentLobbyView : ViewBase
    {
        public delegate void CancelButtonPressedEventHandler();

        [SerializeField]
        private TextMeshProUGUI headerText;

        [SerializeField]
        private TextMeshProUGUI clockText;

        [SerializeField]
        private TextMeshProUGUI userName0Text;

        [SerializeField]
        private TextMeshProUGUI userName1Text;

        [SerializeField]
        private TextMeshProUGUI cancelButtonText;

        [SerializeField]
        private ChatView chatView;

        private DateTime matchEndDate;

        public event CancelButtonPressedEventHandler OnCancelButtonPressed;

        public void InitializeAll(TournamentFightData fightData)
        {
            headerText.SetLocale("lobby_waiting_header");
            cancelButtonText.SetLocale("cancel");

            matchEndDate = fightData.MatchEndUtcDateTime;

            chatView.Init();

            // Calls Update directly so the clock text is filled in before the first frame.
            Update();
        }

        public void OnCancelButtonClick()
        {
            if (OnCancelButtonPressed != null)
            {
                OnCancelButtonPressed.Invoke();
            }
        }

        public void SetUserName0Text(string name)
        {
            userName0Text.text = name;
        }

        public void SetUserName1Text(string name)
        {
            userName1Text.text = name;
        }

        private void Update()
        {
            // Runs every frame. Until InitializeAll sets matchEndDate, it is default(DateTime), so
            // the difference is negative and the clock reads STARTING.... The same text replaces
            // the countdown once one second or less is left.
            TimeSpan diff = matchEndDate.Subtract(DateUtils.GetUTCNowWithServerOffset());
            if (diff.TotalSeconds <= 1)
            {
                clockText.text = "STARTING...";
            }
            else
            {
                clockText.text = diff.ToShortFormat(0, true);
            }
        }

        public class Factory : GameObjectFactory<TournamentLobbyView>, IViewFactory
        {
            [Inject("UpperLayer")]
            private IViewContainer parent;

            /// <summary>
            /// Creating through the factory also activates the clone in the container injected
            /// under the UpperLayer id; Build exposes the same path through IViewFactory.
            /// </summary>
            public override TournamentLobbyView Create()
            {
                TournamentLobbyView clone = base.Create();

                parent.SetActiveView(clone);

                return clone;
            }

            public IView Build()
            {
                return Create();
            }
        }

        public override ViewType ViewType
        {
            get { return ViewType.TournamentLobby; }
        }
    }
}
