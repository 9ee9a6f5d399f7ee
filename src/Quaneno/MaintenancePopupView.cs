/*
 * Shows a maintenance popup whose title and body come from localisation keys, so its Data carries
 * nothing. The factory builds the view, fills its text and makes it the active view of the
 * container injected as TopLayer.
 */
using UnityEngine;
using Pellabex.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class MaintenancePopupView : PopupViewBase<MaintenancePopupView.Data>
    {
        public class Data
        {   
			
        }

        [SerializeField]
		private TMPro.TextMeshProUGUI titleText;

        [SerializeField]
		private TMPro.TextMeshProUGUI contentText;

        public override void Populate(Data data)
		{
			titleText.SetLocale("maintenance_popup_title", false);
			contentText.SetLocale("maintenance_popup_content", false);
		}

        public override void Initialise()
        {
			
        }

        public override void Activate() {
            
        }

        public override void Deactivate() {

        }

        public class Factory : GameObjectFactory<MaintenancePopupView>, IPopupViewFactory<Data>
        {
            [Inject("TopLayer")]
            private IViewContainer popupLayerContainer;

            public void Create(Data data)
            {
                MaintenancePopupView view = Create();
                // Populate runs before SetActiveView, so the text is already set when the popup is
                // placed in the layer.
                view.Populate(data);
                popupLayerContainer.SetActiveView(view);
            }
        }
    }
}
