/*
 * Shows a popup with the player's current level and the XP left until the next level, inside a
 * talk bubble placed near an info button. A nested Zenject factory creates the view and registers
 * it as the active view on the container injected under "PopupLayer". Populate fills the text,
 * SetPositionRelativeToButton places the bubble, and Close, also reached by a background click,
 * destroys the view's GameObject.
 */
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class UserLevelInfoView : Pellabex.UI.ViewBase
    {
        [SerializeField]
        private TMPro.TextMeshPro userLevelInfoText;
        [SerializeField]
        private RectTransform talkBubble;
        // La posicion relativa de la ventana respecto de la posicion de el boton de pulsacion
        private float Y_OFFSET = -25;

        public override Pellabex.UI.ViewType ViewType
        {
            get
            {
                return Pellabex.UI.ViewType.UserLevelInfo;
            }
        }

        public void Populate()
        {
            // Fills the "user_level_ui" template with four parameters in order; the last is
            // GetXpToLevelUp minus GetCurrentLevelXp, so a threshold of 500 and current-level XP
            // of 320 shows 180.
            userLevelInfoText.SetLocale("user_level_ui",
                false,
                new TMPro.LocaleParam("user_level_label"),
                new TMPro.LocaleParam(Global.User.Fighter.Level.ToString()),
                new TMPro.LocaleParam("xp_to_next_label"),
                new TMPro.LocaleParam((Global.User.GetXpToLevelUp() - Global.User.GetCurrentLevelXp()).ToString())
           );
            Debug.LogWarning ("Recien llamado al populate en UserInfoView. La cadena vale: " + userLevelInfoText.text);
        }

        public void SetPositionRelativeToButton(Vector3 infoButtonPosition)
        {
            // The bubble is moved onto the button's world position first, so Y_OFFSET shifts it
            // relative to the button rather than relative to its previous spot.
            this.talkBubble.transform.position = new Vector3(infoButtonPosition.x, infoButtonPosition.y, infoButtonPosition.z);
            var anchoredPosition = this.talkBubble.GetComponent<RectTransform>();
            // Only the y of the anchored position changes; with Y_OFFSET at -25 the bubble ends 25
            // units below the button.
            anchoredPosition.anchoredPosition = new Vector2(anchoredPosition.anchoredPosition.x, anchoredPosition.anchoredPosition.y + Y_OFFSET);
        }

        public void Close()
        {
            GameObject.Destroy(gameObject);
        }

        public void OnBackgroundClick()
        {
            this.Close();
        }

        public class Factory : Zenject.GameObjectFactory<UserLevelInfoView>, Pellabex.UI.IViewFactory
        {
            [Zenject.Inject("PopupLayer")]
            private Pellabex.UI.IViewContainer parent;

            /// <summary>
            /// Registering with the popup container right after creation makes every view built
            /// here the active one.
            /// </summary>
            public override UserLevelInfoView Create()
            {
                var rtn = base.Create();
                parent.SetActiveView(rtn);
                return rtn;
            }

            /// <summary>
            /// Build forwards to Create, so callers going through IViewFactory also get the
            /// active-view registration.
            /// </summary>
            public Pellabex.UI.IView Build()
            {
                return Create();
            }
        }
    }
}
