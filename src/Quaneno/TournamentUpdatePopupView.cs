/*
 * Popup that reports a tournament update. The Factory creates it, calls Populate and hands it to
 * the injected popup layer. Populate sets the localized title and OK label and then the body text.
 * The popup registers with BackButtonManager in Start and unregisters in OnDestroy. The back
 * button, a background click and the close button all lead to OnCloseClick, which destroys the
 * popup's GameObject.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using System;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class TournamentUpdatePopupView : PopupViewBase<TournamentUpdatePopupView.Data>
    {
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI bodyText;
        [SerializeField]
        private TextMeshProUGUI okText;

        public override void Initialise()
        {
        }

        public override void Activate()
        {
        }

        /// <summary>
        /// The passed data is not read here; the texts come only from localisation keys.
        /// </summary>
        public override void Populate(TournamentUpdatePopupView.Data data)
        {
            titleText.SetLocale("tournament_update_label", true);
            okText.SetLocale("ok", true);

            DeterminePopupContents();
        }

        private void DeterminePopupContents()
        {
            var didWin     = true;
            var hasAdvanced = true;
            var popupText   = String.Empty;

            if (didWin)
            {
                if (hasAdvanced)
                {
                    popupText = LocalisationManager.GetLocale("tournament_win_label");
                }
                else
                {
                    popupText = LocalisationManager.GetLocale("tournament_progress_label");
                }
            }
            else
            {
                popupText = LocalisationManager.GetLocale("tournament_lose_label");
            }
            bodyText.text = popupText;
        }

        public override void Deactivate()
        {
        }


        /// <summary>
        /// Registering at the CurrentScene priority makes the back button close this popup through
        /// OnBackButton.
        /// </summary>
        private void Start()
        {
            BackButtonManager.Register(OnBackButton, BackButtonPriority.CurrentScene);
        }


        /// <summary>
        /// Pairs with the registration in Start so BackButtonManager does not keep a callback to a
        /// destroyed popup.
        /// </summary>
        private void OnDestroy()
        {
            BackButtonManager.Unregister (OnBackButton);
        }


        private void OnBackButton()
        {
            OnCloseClick();
        }


        /// <summary>
        /// Destroying the whole GameObject also triggers OnDestroy, which removes the back-button
        /// handler.
        /// </summary>
        public void OnCloseClick()
        {
            Destroy(gameObject);
        }

        public void OnBackgroundClick()
        {
            OnCloseClick();
        }

        public class Factory : GameObjectFactory<TournamentUpdatePopupView>, IPopupViewFactory<TournamentUpdatePopupView.Data>
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;


            /// <summary>
            /// Populate runs before SetActiveView, so the texts are filled before the layer shows
            /// the view.
            /// </summary>
            public void Create(TournamentUpdatePopupView.Data data)
            {
                var newView = base.Create();
                newView.Populate(data);
                popupLayerContainer.SetActiveView(newView);
            }
        }

        public class Data
        {
            public string Test { get; private set; }

            public Data(string test)
            {
                Test = test;
            }
        }
    }
}
