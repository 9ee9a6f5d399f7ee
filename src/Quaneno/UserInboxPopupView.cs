/*
 * Shows one inbox message in a popup. Data copies locale keys, an image asset id and a DLS event
 * name from a UserMessageData; the Factory creates the view, populates it, and activates it in the
 * popup layer. Populate localises the texts, loads the sprite, and keeps the event name for the
 * action button. The button dispatches that event and then closes the popup, while the back button
 * closes it without dispatching anything.
 */
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Pellabex.DLS;
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
    public class UserInboxPopupView : PopupViewBase<UserInboxPopupView.Data>
    {
        public class Factory : GameObjectFactory<UserInboxPopupView>, IPopupViewFactory<Data>
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;

            public void Create(Data data)
            {
                UserInboxPopupView view = Create();
                view.Populate(data);

                popupLayerContainer.SetActiveView(view);
            }
        }

        public class Data
        {
            public Data( UserMessageData userMessage)
            {
                // Title, Message and ButtonText hold locale keys, as Populate passes them to
                // SetLocale rather than showing them as they are.
                this.Title = userMessage.titleLocale;
                this.Message = userMessage.contentLocale;
                this.ButtonText = userMessage.actionLocale;
                this.AssetID = userMessage.smImage;
                this.DLSCallback = userMessage.dlsCall;
            }

            public string Title { get; private set; }
            public string Message { get; private set; }
            public string ButtonText { get; private set; }
            public string AssetID { get; private set; }
            public string DLSCallback { get; private set; }
        }

        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI contentText;
        [SerializeField]
        private Image messageImage;
        [SerializeField]
        private TextMeshProUGUI buttonText;

        private string dLSCallback;
        public override void Populate(Data data)
        {
            titleText.SetLocale(data.Title, true);
            contentText.SetLocale(data.Message, false);
            buttonText.SetLocale(data.ButtonText, false);
            messageImage.sprite = AssetManager.GetUnityAsset<Sprite>(data.AssetID);
            // Resizes the image to the loaded sprite's pixel size, so the layout follows whatever
            // asset the message names.
            messageImage.SetNativeSize();
            dLSCallback = data.DLSCallback;

        }

        #region IView implementation
        public override void Initialise()
        {
        }

        public override void Activate()
        {

        }

        public override void Deactivate()
        {
        }
        #endregion
        
        private void Start()
        {
            BackButtonManager.Register(OnBackButton, 3);
        }

        private void OnDestroy()
        {
            BackButtonManager.Unregister(OnBackButton);
        }

        private void OnBackButton()
        {
            Close();
        }

        public void Close()
        {
            GameObject.Destroy(this.gameObject);
        }

        public void OnButtonClick()
        {
            // The event goes out with a null argument before Close destroys the popup; Close then
            // triggers OnDestroy, which unregisters the back-button handler.
            DLSManager.DispatchEvent(dLSCallback, null);

            Close();
        }
    }
}
