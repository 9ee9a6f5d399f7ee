/*
 * Runs the reconnect lobby screen. Activate sets the localised header and cancel button texts, and
 * the cancel button forwards its click to OnCancelButtonPressed subscribers.
 */
using TMPro;
using UnityEngine;
using Pellabex.UI;
using Zenject;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
    public class ReconnectLobbyView : ViewBase
    {
        /// <summary>
        /// Builds the view and makes it the active view of the container injected under the
        /// "UpperLayer" id, as the raid lobby factory does.
        /// </summary>
        public class Factory : GameObjectFactory<ReconnectLobbyView>, IViewFactory
        {
           [Zenject.Inject("UpperLayer")]
            IViewContainer parent;

            public override ReconnectLobbyView Create()
            {
                ReconnectLobbyView ret = base.Create();
                parent.SetActiveView(ret);
                return ret;
            }

            public IView Build()
            {
                return Create();
            }
        }

        [SerializeField] TextMeshProUGUI searchHeader;
        [SerializeField] TextMeshProUGUI cancelButtonText;

        public delegate void CancelButtonPressedEventHandler();

        public event CancelButtonPressedEventHandler OnCancelButtonPressed;

        public override void Activate()
        {
            base.Activate();
            searchHeader.SetLocale("reconnect_header");
            cancelButtonText.SetLocale("cancel");
        }

        public void InitializeAll(TournamentFightData fightData)
        {
            Update();
        }

        public void OnCancelButtonClick()
        {
            // The null check avoids an exception when no listener is attached.
            if (OnCancelButtonPressed != null)
            {
                OnCancelButtonPressed();
            }
        }

        void Update()
        {
        }

        public override ViewType ViewType
        {
            get
            {
                return ViewType.ReconnectLobby;
            }
        }
    }
}
