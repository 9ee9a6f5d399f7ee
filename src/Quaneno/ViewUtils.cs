/*
 * Creates, tracks and removes transient UI over a Unity scene: tutorial pointers and highlights,
 * message panels, loading blockers, a video panel, web views, popups and a native Android alert.
 * Most members are static and keep single static references to what they create. Pointer,
 * highlight and web view calls replace the tracked object, and the matching Hide call destroys it
 * and clears the reference. Loading panels are created only while none is tracked. Prefab elements
 * are parented to ViewLayer, which SetViewLayer must set first, while panels attach to scene
 * objects found by the names TopCanvas and PopupLayer. RegisterDLSAliases exposes many of these
 * methods to DLSManager under string keys and reads Instance, so it depends on Start having run.
 */
using Pellabex.Assets;
using Pellabex.Bugeye;
using Pellabex.DLS;
using Pellabex.UI;
using Pellabex.Utils;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Pellabex.Quaneno
{
    public class ViewUtils : MonoBehaviour
    {
        /// <summary>
        /// Signature of the Android alert result callback; the string is whatever
        /// alertButtonClickedEvent delivers, forwarded unchanged.
        /// </summary>
        public delegate void NativeAlertResultEventHandler(String text);
        /// <summary>
        /// Raised from OnEtceteraAndroidManagerAlertButtonClicked after an alert from
        /// ShowNativeAlert is answered; with no subscribers the result is dropped.
        /// </summary>
        public event NativeAlertResultEventHandler OnNativeAlertResult;

        /// <summary>
        /// Overlay toggled by ShowDisableOverlay and HideDisableOverlay; it must be assigned in the
        /// inspector because those methods dereference it without a check.
        /// </summary>
        [SerializeField] private GameObject disableOverlayGO;

        /// <summary>
        /// Reference resolution for layout math; CanvasHeight scales the screen height to a canvas
        /// exactly REF_WIDTH units wide.
        /// </summary>
        public const float REF_WIDTH = 1334;
        public const float REF_HEIGHT = 750;
        /// <summary>
        /// Equals REF_WIDTH / REF_HEIGHT, 1334 / 750, rounded to float precision.
        /// </summary>
        public const float REF_ASPECT_RATIO = 1.7786666f;

        /// <summary>
        /// Only the most recently created pointer and highlight are tracked, so HidePointer and
        /// HideHighlight destroy that one.
        /// </summary>
        private static GameObject pointerGO;
        private static GameObject highlightGO;

        /// <summary>
        /// Cached game view size; Vector2.zero marks it as not yet read, see GetScreenSize.
        /// </summary>
        private static Vector2 screenSize;
        /// <summary>
        /// Each of these holds the single live instance of its panel, so Show methods can reuse it
        /// or skip creation and Hide methods know what to destroy.
        /// </summary>
        private static LoadingPanelView loadingPanelView;
        private static UniWebView webView;
        private static GameObject loadingSpinnerView;
        private static BlackoutLoadingPanelView blackLoadingPanel;
        private static BugeyeManager bugeyeManager;

        /// <summary>
        /// Panels created by ShowMessage and ShowChainedMessages, kept so HideMessages can hide or
        /// advance them later.
        /// </summary>
        private static List<MessagePanelView> messagePanelViews = new List<MessagePanelView>();

        public static int ScreenWidth
        {
            get { return Screen.width; }
        }

        public static int ScreenHeight
        {
            get { return Screen.height; }
        }

        public static float CanvasHeight
        {
            // Height of the canvas once its width is normalised to REF_WIDTH, computed in float
            // because REF_WIDTH is a float constant. Example: a 1920 by 1080 screen gives 1334 /
            // 1920 * 1080 = 750.375, while a 1024 by 768 screen gives 1000.5.
            get { return REF_WIDTH / ScreenWidth * ScreenHeight; }
        }

        /// <summary>
        /// Set in Start, so it is null until the first ViewUtils component has started; a later
        /// starting instance overwrites it.
        /// </summary>
        public static ViewUtils Instance { get; private set; }

        /// <summary>
        /// Parent for prefabs created by the pointer, highlight, message, dynamic prefab and info
        /// popup methods; assign it with SetViewLayer before calling any of them.
        /// </summary>
        public static Transform ViewLayer { get; private set; }

        void Start()
        {
            // Instance must be set before RegisterDLSAliases runs, because that method binds
            // Instance.ShowDisableOverlay and Instance.HideDisableOverlay, and creating a delegate
            // on a null instance throws.
            Instance = this;
            // Subscribes to the plugin's static event so button presses on alerts from
            // ShowNativeAlert reach OnNativeAlertResult.
            EtceteraAndroidManager.alertButtonClickedEvent += OnEtceteraAndroidManagerAlertButtonClicked;
        }

        public void ShowNativeAlert(string title, string content, string acceptButtonText, string cancelButtonText)
        {
            // Returns at once; the chosen result arrives later through alertButtonClickedEvent,
            // not as a return value.
            EtceteraAndroid.showAlert(title, content, acceptButtonText, cancelButtonText);
        }

        private void OnEtceteraAndroidManagerAlertButtonClicked(string result)
        {
            if (OnNativeAlertResult != null) OnNativeAlertResult(result);
        }

        /// <summary>
        /// Reads the editor Game view size once and caches it in screenSize. Reflection fetches the
        /// non-public static GetMainGameView, then the non-public instance property
        /// currentGameViewSize, then the public width and height on that size object. Later calls
        /// return the cached value, so a resized game view is not picked up.
        /// </summary>
        public static Vector2 GetScreenSize()
        {
            // A read that yields zero width and height leaves the sentinel in place, so the
            // reflection runs again on the next call.
            if (screenSize == Vector2.zero)
            {
                // Use reflection because there seems to be no way to get the game view size otherwise.
                Type gameViewType = Type.GetType("UnityEditor.GameView,UnityEditor");
                MethodInfo getMainGameViewMethod = gameViewType.GetMethod("GetMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
                object gameViewObject = getMainGameViewMethod.Invoke(null, null);
                PropertyInfo gameViewSizeProperty = gameViewType.GetProperty("currentGameViewSize", BindingFlags.NonPublic | BindingFlags.Instance);
                object gameViewSize = gameViewSizeProperty.GetValue(gameViewObject, null);
                Type gameViewSizeType = gameViewSize.GetType();
                // The boxed values are unboxed straight to int, so these properties must be
                // int-typed or the cast throws InvalidCastException.
                int width = (int)gameViewSizeType.GetProperty("width").GetValue(gameViewSize, null);
                int height = (int)gameViewSizeType.GetProperty("height").GetValue(gameViewSize, null);
                screenSize = new Vector2(width, height);
            }
            return screenSize;
        }

        public static void SetViewLayer(Transform viewLayer)
        {
            ViewLayer = viewLayer;
        }

        /// <summary>
        /// Maps string keys to handlers in DLSManager so scripts can call these methods by name.
        /// The generic type arguments must match each method's parameter list in order, including
        /// parameters that have defaults.
        /// </summary>
        public static void RegisterDLSAliases()
        {
            DLSManager.RegisterAction<string>("ViewUtils.DestroyGameObjectWithPath", DestroyGameObjectWithPath);
            DLSManager.RegisterAction<string>("ViewUtils.DestroyGameObjectWithTag", DestroyGameObjectWithTag);
            DLSManager.RegisterAction<String, String, bool>("ViewUtils.SwitchGameObjectMonoBehaviorWithPath", SwitchGameObjectMonoBehaviorWithPath);
            DLSManager.RegisterAction<String, String, bool>("ViewUtils.SwitchGameObjectMonoBehaviorWithTag", SwitchGameObjectMonoBehaviorWithTag);
            DLSManager.RegisterAction<string, string, string, int>("ViewUtils.ShowDynamicPrefab", ShowDynamicPrefab);
            DLSManager.RegisterAction<string, bool, float, float, float, float, bool>("ViewUtils.ShowPointerWithName", ShowPointerWithName);
            DLSManager.RegisterAction<string, bool, float, float, float, float, bool>("ViewUtils.ShowPointerWithTag", ShowPointerWithTag);
            DLSManager.RegisterAction<string, string, float, bool>("ViewUtils.ShowPointerBetween", ShowPointerBetween);
            DLSManager.RegisterAction<string, float, float, float, bool, bool>("ViewUtils.ShowPointerSwipe", ShowPointerSwipe);
            DLSManager.RegisterAction("ViewUtils.HidePointer", HidePointer);
            DLSManager.RegisterAction<string, string, bool, float, string, string, int>("ViewUtils.ShowMessage", ShowMessage);
            DLSManager.RegisterAction<string, string, bool, float, string, string, int>("ViewUtils.ShowLocalisedMessage", ShowLocalisedMessage);
            // The chained variants take List<object> as the list type; ShowChainedMessages
            // converts the entries to strings.
            DLSManager.RegisterAction<string, List<object>, bool, string, bool, bool, int>("ViewUtils.ShowChainedMessages", ShowChainedMessages);
            DLSManager.RegisterAction<string, List<object>, bool, string, bool, bool, int>("ViewUtils.ShowChainedLocalisedMessages", ShowChainedLocalisedMessages);
            DLSManager.RegisterAction<bool>("ViewUtils.HideMessages", HideMessages);
            DLSManager.RegisterAction<string, float, float, float, float, bool, bool, bool, bool>("ViewUtils.ShowHighlightWithName", ShowHighlightWithName); ;
            DLSManager.RegisterAction<string, float, float, float, float, bool, bool, bool, bool>("ViewUtils.ShowHighlightWithTag", ShowHighlightWithTag); ;
            DLSManager.RegisterAction<float, float, float, float, bool, bool, bool, bool>("ViewUtils.ShowHighlight", ShowHighlight); ;
            DLSManager.RegisterAction("ViewUtils.HideHighlight", HideHighlight);
            DLSManager.RegisterAction("ViewUtils.ShowLoginPanel", ShowLoginPanel);
            // These two bind whichever component is Instance at registration time; if Instance is
            // replaced afterwards, the keys still target the earlier component.
            DLSManager.RegisterAction("ViewUtils.ShowDisableOverlay", Instance.ShowDisableOverlay);
            DLSManager.RegisterAction("ViewUtils.HideDisableOverlay", Instance.HideDisableOverlay);
        }

        /* GameObject Finder Methods */

        public static void DestroyGameObjectWithPath(string path)
        {
            // GameObject.Find matches active objects by name or hierarchy path; a missing object
            // is ignored. Destroy takes effect at the end of the frame, not immediately.
            GameObject go = GameObject.Find(path);
            if (go != null) Destroy(go);
        }

        public static void DestroyGameObjectWithTag(string tag)
        {
            // FindGameObjectWithTag returns a single object, so only one tagged object is
            // destroyed per call.
            GameObject go = GameObject.FindGameObjectWithTag(tag);
            if (go != null) Destroy(go);
        }

        public static void SwitchGameObjectMonoBehaviorWithPath(string path, string monoBehaviorName, bool enabled)
        {
            GameObject go = GameObject.Find(path);
            if (go != null) SwitchGameObjectMonoBehavior(go, monoBehaviorName, enabled);
        }

        public static void SwitchGameObjectMonoBehaviorWithTag(string tag, string monoBehaviorName, bool enabled)
        {
            GameObject go = GameObject.FindGameObjectWithTag(tag);
            if (go != null) SwitchGameObjectMonoBehavior(go, monoBehaviorName, enabled);
        }

        public static void SwitchGameObjectMonoBehavior(GameObject go, string monoBehaviorName, bool enabled)
        {
            // Looks the component up by its type name; if none exists or it is not a
            // MonoBehaviour, the as-cast yields null and nothing changes. The caller must pass a
            // non-null go.
            MonoBehaviour monoBehavior = go.GetComponent(monoBehaviorName) as MonoBehaviour;
            if (monoBehavior != null) monoBehavior.enabled = enabled;
        }

        public static void ShowDynamicPrefab(string assetId, String name = "", string tag = "", int layer = 1)
        {
            Transform viewLayer = ViewLayer;
            var asset = AssetManager.GetUnityAsset<GameObject>(assetId);
            GameObject go = Instantiate(asset);
            // The object is named after assetId when no name is given, and the tag is set only
            // when one is given, otherwise keeping the prefab's tag.
            go.name = String.IsNullOrEmpty(name) ? assetId : name;
            if (!string.IsNullOrEmpty(tag)) go.tag = tag;
            // Passing false keeps the prefab's local position, rotation and scale relative to
            // ViewLayer instead of preserving its world placement.
            go.transform.SetParent(viewLayer, false);
        }

        public static void SetButtonInteractable(Button button, bool interactable)
        {
            // Unity's bool conversion skips both null and destroyed buttons; the other setters
            // below have no such check and need a live component.
            if (button)
                button.interactable = interactable;
        }

        public static void SetInputFieldInteractable(InputField inputField, bool interactable)
        {
            inputField.interactable = interactable;
        }

        public static void SetToggleInteractable(Toggle toggle, bool interactable)
        {
            toggle.interactable = interactable;
        }

        public static void SetSliderInteractable(Slider slider, bool interactable)
        {
            slider.interactable = interactable;
        }

        /* Message Methods */

        public static void ShowMessage(string id, string localeId, bool pause = false, float duration = 0f,
            string layoutType = "LAYOUT_TYPE_TOP_LEFT", string messageOrder = "", int portraitId = 1)
        {
            // Creates a new AppMessagePanel under ViewLayer on every call; earlier panels are not
            // replaced.
            var go = GameObjectUtils.InstantiatePrefab("App/UI/AppMessagePanel", "AppMessagePanel",
                ViewLayer);
            var messagePanelView = go.GetComponent<MessagePanelView>();
            // pause is passed twice, once negated, so the panel receives opposite values for those
            // two arguments.
            messagePanelView.Init(id, localeId, duration, layoutType, true, !pause, pause,
                messageOrder, portraitId);
            messagePanelViews.Add(messagePanelView);
        }

        public static void ShowLocalisedMessage(string id, string localeId, bool pause = false,
            float duration = 0f,
            string layoutType = "LAYOUT_TYPE_TOP_LEFT", string messageOrder = "", int portraitId = 1)
        {
            // Behaves exactly like ShowMessage; it is a separate entry point with its own DLS key.
            ShowMessage(id, localeId, pause, duration, layoutType, messageOrder, portraitId);
        }

        public static void ShowChainedMessages(string id, List<object> locales, bool pause = false,
            string layoutType = "LAYOUT_TYPE_TOP_LEFT",
            bool animated = false, bool useFinalButton = false, int portraitId = 1)
        {
            var go = GameObjectUtils.InstantiatePrefab("App/UI/AppChainedMessagePanel",
                "AppChainedMessagePanel", ViewLayer);
            var messagePanelView = go.GetComponent<ChainedMessagePanelView>();
            // Entries that are not strings become null through the as-cast. A null locales list
            // throws here, after the panel has already been instantiated.
            messagePanelView.Init(id, locales.ConvertAll(message => message as string), pause,
                layoutType, animated, useFinalButton, portraitId);
            messagePanelViews.Add(messagePanelView);
        }

        public static void ShowChainedLocalisedMessages(string id, List<object> locales, bool pause = false,
            string layoutType = "LAYOUT_TYPE_TOP_LEFT", bool animated = false, bool useFinalButton = false,
            int portraitId = 1)
        {
            ShowChainedMessages(id, locales, pause, layoutType, animated, useFinalButton, portraitId);
        }

        public static void HideMessages(bool iterateChained = false)
        {
            // Walks the list from the end so that Remove calls inside the loop do not shift
            // entries not yet visited. With iterateChained true, chained panels are advanced with
            // TryNextMessage and stay tracked, while plain panels are hidden and removed. Example:
            // [plain A, chained B] with true leaves [B] after B tries its next message; with false
            // both are hidden and the list is emptied.
            for (var i = messagePanelViews.Count - 1; i >= 0; i--)
            {
                var messagePanelView = messagePanelViews[i];
                if (messagePanelView is ChainedMessagePanelView && iterateChained)
                    (messagePanelView as ChainedMessagePanelView).TryNextMessage();
                else
                {
                    messagePanelView.Hide();
                    messagePanelViews.Remove(messagePanelView);
                }
            }
        }

        /* Pointer Methods */

        public static void ShowPointerWithName(string name, bool tap, float offsetX = 0, float offsetY = 0, float originX = 20, float originY = -20, bool upsideDown = false)
        {
            GameObject go = GameObject.Find(name);
            // A missing or inactive object produces no pointer. originX and originY default to 20
            // and -20 and are passed straight through to PointerView.
            if (go != null) ShowPointer(go, tap, offsetX, offsetY, originX, originY, upsideDown);
        }

        public static void ShowPointerWithTag(string tag, bool tap, float offsetX = 0, float offsetY = 0, float originX = 20, float originY = -20, bool upsideDown = false)
        {
            GameObject go = GameObject.FindWithTag(tag);
            if (go != null) ShowPointer(go, tap, offsetX, offsetY, originX, originY, upsideDown);
        }

        public static void ShowPointerBetween(string fromGOName, string toGOName, float duration, bool upsideDown = false)
        {
            // Both named objects must exist, since their transforms are read below without a null
            // check; the pointer animates between their world positions over duration.
            GameObject fromGO = GameObject.Find(fromGOName);
            GameObject toGO = GameObject.Find(toGOName);
            // Overwrites pointerGO, so the new pointer becomes the one HidePointer removes.
            pointerGO = GameObjectUtils.InstantiatePrefab(upsideDown ? "App/UI/AppPointerUpsideDown" : "App/UI/AppPointer",
                "Pointer", ViewLayer);
            pointerGO.GetComponent<PointerView>().Init(fromGO.transform.position, toGO.transform.position, duration);
        }

        public static void ShowPointerSwipe(string fromGOName, float xTargetOffset, float yTargetOffset, float duration, bool upsideDown = false, bool isReversed = false)
        {
            GameObject fromGO = GameObject.Find(fromGOName);
            Vector3 from = fromGO.transform.position;
            // The target keeps the source z and shifts x and y by the offsets. Example: a source
            // at (100, 200, 0) with offsets 50 and -30 gives (150, 170, 0).
            Vector3 to = new Vector3(from.x + xTargetOffset, from.y + yTargetOffset, from.z);
            pointerGO = GameObjectUtils.InstantiatePrefab(upsideDown ? "App/UI/AppPointerUpsideDown" : "App/UI/AppPointer",
                "Pointer", ViewLayer);

            // isReversed swaps the endpoints, so the same swipe plays from the target back to the
            // source.
            if (!isReversed)
            {
                pointerGO.GetComponent<PointerView>().Init(from, to, duration);
                return;
            }

            pointerGO.GetComponent<PointerView>().Init(to, from, duration);
        }

        public static void ShowPointer(GameObject pointedGO, bool tap, float offsetX = 0, float offsetY = 0, float originX = 20, float originY = -20, bool upsideDown = false)
        {
            pointerGO = GameObjectUtils.InstantiatePrefab(upsideDown ? "App/UI/AppPointerUpsideDown" : "App/UI/AppPointer", "Pointer", ViewLayer);

            // Objects with a RectTransform get that overload of Init, objects without one get the
            // plain Transform overload.
            if (pointedGO.GetComponent<RectTransform>() != null)
            {
                pointerGO.GetComponent<PointerView>().Init(pointedGO.GetComponent<RectTransform>(), tap, offsetX, offsetY, originX, originY);
                return;
            }

            pointerGO.GetComponent<PointerView>().Init(pointedGO.transform, tap, offsetX, offsetY, originX, originY);
        }

        public static void HidePointer()
        {
            if (pointerGO != null)
            {
                Destroy(pointerGO);
                // Clearing the reference after Destroy makes repeated calls no-ops.
                pointerGO = null;
            }
        }

        /* Highlight Methods */

        public static void ShowHighlightWithName(string name, float width = 0, float height = 0, float offsetX = 0,
            float offsetY = 0, bool bounce = false, bool variant = false, bool focusClick = false, bool hideHighlight = false)
        {
            GameObject go = GameObject.Find(name);
            if (go != null)
            {
                RectTransform rt = go.GetComponent<RectTransform>();
                GameObject canvasGO = GameObjectUtils.GetParentCanvasGameObject(go);
                // Bounds are taken relative to the owning canvas's transform, so the center and
                // size are in canvas coordinates rather than world ones.
                Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasGO.transform, rt);
                // A width or height of 0 means automatic: the target's size plus 10 units.
                // Example: a 200 by 80 button with both left at 0 gets a 210 by 90 highlight; the
                // offsets move only the center.
                ShowHighlight(bounds.center.x + offsetX, bounds.center.y + offsetY,
                    width != 0 ? width : bounds.size.x + 10, height != 0 ? height : bounds.size.y + 10, bounce,
                    variant, focusClick, hideHighlight);
            }
        }

        public static void ShowHighlightWithTag(string tag, float width = 0, float height = 0, float offsetX = 0,
            float offsetY = 0, bool bounce = false, bool variant = false, bool focusClick = false, bool hideHighlight = false)
        {
            // Same computation as ShowHighlightWithName, except the target is found by tag.
            GameObject go = GameObject.FindWithTag(tag);
            if (go != null)
            {
                RectTransform rt = go.GetComponent<RectTransform>();
                GameObject canvasGO = GameObjectUtils.GetParentCanvasGameObject(go);
                Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasGO.transform, rt);
                ShowHighlight(bounds.center.x + offsetX, bounds.center.y + offsetY,
                    width != 0 ? width : bounds.size.x + 10, height != 0 ? height : bounds.size.y + 10, bounce,
                    variant, focusClick, hideHighlight);
            }
        }

        public static void ShowHighlight(float positionX, float positionY, float width, float height, bool bounce = false, bool variant = false, bool focusClick = false, bool hideHighlight = false)
        {
            // variant picks between two highlight prefabs, and highlightGO is overwritten so only
            // the newest highlight is tracked.
            highlightGO = GameObjectUtils.InstantiatePrefab(variant ? "App/UI/AppHighlight1" : "App/UI/AppHighlight0", "Highlight", ViewLayer);
            // HighlightView lives on a child named Highlight, not on the prefab root, so the
            // lookup goes through transform.Find.
            highlightGO.transform.Find("Highlight").GetComponent<HighlightView>().Init(new Vector2(positionX, positionY), width, height, bounce, focusClick, hideHighlight);
        }

        public static void HideHighlight()
        {
            if (highlightGO != null)
            {
                Destroy(highlightGO);
                highlightGO = null;
            }
        }

        /* Info Popup */

        public static void ShowInfoPopup(RectTransform source, string locale, PopupOrientation popupOrientation, bool useSmallPopup = false)
        {
            // Every call creates a new InfoPopup under ViewLayer; nothing here tracks or removes
            // it.
            GameObject infoPopup = GameObjectUtils.InstantiatePrefab("Meta/InfoPopup", "InfoPopup", ViewLayer);
            InfoTextPopup infoTextPopup = infoPopup.GetComponent<InfoTextPopup>();
            infoTextPopup.Init(locale, source, popupOrientation, useSmallPopup);
        }

        /* Bugeye */

        public static GameObject ShowVideoPanel()
        {
            // The first call instantiates the video panel under PopupLayer and caches its
            // BugeyeManager; later calls reuse it by calling Show instead of creating another.
            if (bugeyeManager == null)
            {
                GameObject videoPanel = GameObjectUtils.InstantiatePrefab("VideoPanelAndroid", "VideoPanel", GameObject.Find("PopupLayer").transform);
                // Moving it to the last sibling draws it above the other PopupLayer children.
                videoPanel.transform.SetAsLastSibling();
                bugeyeManager = videoPanel.GetComponent<BugeyeManager>();
                return videoPanel;
            }

            bugeyeManager.Show();
            return bugeyeManager.gameObject;
        }

        /* Patch Panels */

        public static void ShowBlackLoadingPanel(bool fade, Action onComplete = null)
        {
            // Returns without calling onComplete when a panel is already tracked.
            if (blackLoadingPanel != null) return;
            var asset = Resources.Load<BlackoutLoadingPanelView>("Prefabs/App/UI/BlackoutLoadingPanel");
            blackLoadingPanel = Instantiate(asset);
            blackLoadingPanel.gameObject.transform.SetParent(GameObject.Find("TopCanvas").transform, false);

            // With fade, onComplete is handed to FadeIn; without it, onComplete runs synchronously
            // right after Show.
            if (fade)
                blackLoadingPanel.FadeIn(onComplete);
            else
            {
                blackLoadingPanel.Show();
                if (onComplete != null) onComplete();
            }

        }

        public static void HideBlackLoadingPanel(bool fade = true, Action onComplete = null)
        {
            // A no-op, and onComplete is not called, when no panel is tracked.
            if (blackLoadingPanel == null) return;

            if (fade)
                blackLoadingPanel.FadeOut(onComplete);
            else
            {
                blackLoadingPanel.Hide();
                if (onComplete != null) onComplete();
            }

            // Cleared immediately even while a fade-out is still running, so ShowBlackLoadingPanel
            // can create a new panel before the old one has finished fading.
            blackLoadingPanel = null;
        }

        public static void ShowLoadingPanel(bool showLoadingBar = true)
        {
            // The panel is created only when none is tracked, so on a repeat call showLoadingBar
            // has no effect.
            if (loadingPanelView == null)
            {
                var prefab = Resources.Load<GameObject>("Prefabs/App/UI/LoadingPanel");
                var loadingPanel = Instantiate(prefab);
                loadingPanel.transform.SetParent(GameObject.Find("TopCanvas").transform, false);
                // As the first sibling it renders beneath the other TopCanvas children, which draw
                // after it.
                loadingPanel.transform.SetAsFirstSibling();
                loadingPanelView = loadingPanel.GetComponent<LoadingPanelView>();

                if (!showLoadingBar) loadingPanelView.HideLoadingBar();
            }
        }

        public static void HideLoadingPanel()
        {
            if (loadingPanelView != null)
            {
                Destroy(loadingPanelView.gameObject);
                loadingPanelView = null;
            }
        }

        /// <summary>
        /// A coroutine that must be started with StartCoroutine on some MonoBehaviour;
        /// WaitForSecondsRealtime ignores Time.timeScale, so the delay elapses even while time is
        /// scaled to zero.
        /// </summary>
        public static IEnumerator DelayedHideLoadingPanel(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            if (loadingPanelView != null)
            {
                HideLoadingPanel();
            }
        }

        public static void ShowLoginPanel()
        {
            var prefab = Resources.Load<GameObject>("Prefabs/LoginPanel");
            var loginPanel = Instantiate(prefab);
            loginPanel.transform.SetParent(GameObject.Find("PopupLayer").transform, false);
        }

        public static void ShowWebViewWithUrl(String url, int offset)
        {
            // Replaces any existing web view, then loads the url and shows the view only after a
            // successful load; a failed load leaves it hidden.
            DestroyWebView();
            CreateWebView(offset);

            webView.url = url;
            // The handler unsubscribes itself on the first completion, so it runs once per
            // ShowWebViewWithUrl call.
            webView.OnLoadComplete += WebViewOnLoadComplete;
            webView.Load();
        }

        public static void ShowWebViewWithContent(string content, int offset)
        {
            DestroyWebView();
            CreateWebView(offset);
            webView.LoadHTMLString(content, null);
            // Shown at once without waiting for a load-complete event, unlike ShowWebViewWithUrl.
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }

        private static void WebViewOnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            webView.OnLoadComplete -= WebViewOnLoadComplete;
            if (success) webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }

        private static void CreateWebView(int offset)
        {
            GameObject go = new GameObject("WebView");
            webView = go.AddComponent<UniWebView>();
            webView.toolBarShow = false;
            // A single offset applies to all four edges; 0 or a negative value keeps the default
            // insets.
            if (offset > 0) webView.insets = new UniWebViewEdgeInsets(offset, offset, offset, offset);
        }

        public static void DestroyWebView()
        {
            // Destroying the host GameObject removes the UniWebView component with it.
            if (webView != null) Destroy(webView.gameObject);
        }

        public void ShowDisableOverlay()
        {
            // Instance methods because they use the serialized overlay; scripts reach them through
            // the bindings made in RegisterDLSAliases.
            disableOverlayGO.SetActive(true);
        }

        public void HideDisableOverlay()
        {
            disableOverlayGO.SetActive(false);
        }

        public static void ShowSpinnerLoadingPanel()
        {
            // Created only when no spinner is tracked, and parented under PopupLayer.
            if (loadingSpinnerView == null)
            {
                loadingSpinnerView = Instantiate(Resources.Load<GameObject>("Prefabs/LoadingBlockerView"));
                loadingSpinnerView.transform.SetParent(GameObject.Find("PopupLayer").transform, false);
            }
        }

        public static void HideSpinnerLoadingPanel()
        {
            if (loadingSpinnerView != null)
            {
                Destroy(loadingSpinnerView);
            }
        }

        public static void ShowVanishingText(string content)
        {
            // Each call creates an independent VanishingText under PopupLayer; nothing tracks it.
            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/VanishingText"));
            go.transform.SetParent(GameObject.Find("PopupLayer").transform, false);
            go.GetComponent<VanishingTextView>().Init(content);
        }

        public static IEnumerator ShowVanishingTextDelayed(string content, float delay = 0f)
        {
            // Waits delay real seconds, unaffected by Time.timeScale, before showing the text;
            // like DelayedHideLoadingPanel it needs StartCoroutine to run.
            yield return new WaitForSecondsRealtime(delay);
            ShowVanishingText(content);
        }
    }
}
