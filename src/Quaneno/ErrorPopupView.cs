/*
 * Shows a modal message with an accept button and an optional cancel button, each of which can run
 * a callback. The factory populates the view before making it active in the "TopLayer" container.
 * Start and OnDestroy read the stored data, so Populate must run before them. When DestroyOnClose
 * is false, the popup neither registers for the back button nor destroys itself on click, which
 * leaves its removal to the caller.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class ErrorPopupView : PopupViewBase<ErrorPopupView.Data>
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI bodyText;
        [SerializeField] private TextMeshProUGUI acceptButtonLabelText;
        [SerializeField] private TextMeshProUGUI cancelButtonLabelText;
        
        private Data data;
       
        public class Factory : GameObjectFactory<ErrorPopupView>, IPopupViewFactory<ErrorPopupView.Data>
        {
			[Inject("TopLayer")] private IViewContainer topLayerContainer;

            public void Create(ErrorPopupView.Data data)
            {
                var view = base.Create();
                view.Populate(data);
                topLayerContainer.SetActiveView(view);
            }
        }

        public class Data
        {
            /// <summary>
            /// The accept label defaults to "ok". The default empty cancel label hides the cancel
            /// button; DestroyOnClose defaults to true.
            /// </summary>
            public Data(string title,
                        string body,
                        string acceptButtonLabel = "ok",
                        System.Action acceptCallback = null,
                        string cancelButtonLabel = "",
                        System.Action cancelCallback = null,
                        bool destroyOnClose = true)
            {
                Title = title;
                Body = body;
                AcceptButtonLabel = acceptButtonLabel;
                AcceptCallback = acceptCallback;
                CancelButtonLabel = cancelButtonLabel;
                CancelCallback = cancelCallback;
                DestroyOnClose = destroyOnClose;
            }
            
            public string Title
            {
                get;
                private set;
            }
            
            public string Body
            {
                get;
                private set;
            }

            public string AcceptButtonLabel
            {
                get;
                private set;
            }

            public System.Action AcceptCallback
            {
                get;
                private set;
            }
            
            public string CancelButtonLabel
            {
                get;
                private set;
            }

            public System.Action CancelCallback
            {
                get;
                private set;
            }

            public bool DestroyOnClose
            {
                get;
                private set;
            }
        }
        
        /// <summary>
        /// Sets each text through SetLocale from the given strings. A null or empty cancel label
        /// hides the cancel label's parent object instead of setting its text, which removes the
        /// cancel button.
        /// </summary>
        public override void Populate(ErrorPopupView.Data data)
        {
            this.data = data;
            titleText.SetLocale(data.Title);
            bodyText.SetLocale(data.Body);
            acceptButtonLabelText.SetLocale(data.AcceptButtonLabel, true);

            if (!string.IsNullOrEmpty(data.CancelButtonLabel))
            {
                cancelButtonLabelText.SetLocale(data.CancelButtonLabel, true);
            }
            else
            {
                cancelButtonLabelText.transform.parent.gameObject.SetActive(false);
            }
        }

        public override void Initialise()
        {
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }
        
        /// <summary>
        /// The back button is registered only for popups that close themselves, and OnDestroy
        /// unregisters under the same condition so each registration is matched.
        /// </summary>
        private void Start()
        {
            if (data.DestroyOnClose)
            {
                BackButtonManager.Register(OnBackButton, 3);
            }
        }
        
        private void OnDestroy()
        {
            if (data.DestroyOnClose)
            {
                BackButtonManager.Unregister(OnBackButton);
            }
        }

        /// <summary>
        /// The back button acts exactly like cancel: it runs the cancel callback and closes the
        /// popup when DestroyOnClose is set.
        /// </summary>
        private void OnBackButton()
        {
            OnCancelClick();
        }
        
        /// <summary>
        /// The callback runs before Destroy, so it still sees the popup alive; Destroy itself takes
        /// effect at the end of the frame.
        /// </summary>
        public void OnAcceptClick()
        {
            if (data.AcceptCallback != null)
            {
                data.AcceptCallback.Invoke();
            }
            if (data.DestroyOnClose)
            {
                Destroy(gameObject);
            }
        }

        public void OnCancelClick()
        {
            if (data.CancelCallback != null)
            {
                data.CancelCallback.Invoke();
            }
            if (data.DestroyOnClose)
            {
                Destroy(gameObject);
            }
        }
    }
}
