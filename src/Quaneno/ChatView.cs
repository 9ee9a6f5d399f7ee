/*
 * Runs the chat panel: a scrolling list of message rows, a user count, and an input that opens the
 * device's on-screen keyboard. AddMessage places rows at the bottom, reuses the oldest row once
 * the history is full, and scrolls to the newest. While the keyboard is open, the panel is lifted
 * by the keyboard's height each frame and its buttons are disabled. Once the keyboard reports
 * done, Update restores the position, copies the typed text into the input and enables the
 * buttons. Collapse and Expand slide the panel left by its own width and back.
 */
using Pellabex.Assets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class ChatView : MonoBehaviour
    {
        public delegate void ChatInputEventHandler(string text);
        public event ChatInputEventHandler OnChatInput;

        [SerializeField]
        private ScrollRect messageContainerScrollRect;

        [SerializeField]
        private RectTransform messageContainer;

        [SerializeField]
        private TMPro.TMP_InputField inputText;

        [SerializeField]
        private GameObject userCount;

        [SerializeField]
        private TMPro.TextMeshProUGUI userCountText;

        [SerializeField]
        private GameObject messagePrefab;

        [SerializeField]
        private Button exitButton;

        [SerializeField]
        private Button collapseButton;

        [SerializeField]
        private Button expandButton;

        [SerializeField]
        private Button chatButton;
             
        /// <summary>
        /// Rows are recycled only when more than this many exist, so the list holds at most 21
        /// rows.
        /// </summary>
        private const int MESSAGE_HISTORY_COUNT = 20;
        
        private RectTransform rectTransform;
        private List<ChatMessageView> messageViews = new List<ChatMessageView>();
        private TouchScreenKeyboard keyboard;

        /// <summary>
        /// Panel width read in Start; Collapse slides the panel left by this much to hide it.
        /// </summary>
        private float width;
        private bool collapsed;
        /// <summary>
        /// Vertical anchored position saved when the keyboard opens and restored when it closes.
        /// </summary>
        private float positionY;

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            width = rectTransform.sizeDelta.x;
        }

        /// <summary>
        /// Resets the panel for a new session: expands it if collapsed, destroys every row, blanks
        /// the user count and re-enables the buttons that exit or keyboard input disabled.
        /// </summary>
        public void Init()
        {
            if(collapsed)
            {
                Expand();
            }
            else
            {
                expandButton.gameObject.SetActive(false);
            }

            foreach(ChatMessageView messageView in messageViews)
            {
                GameObject.Destroy(messageView.gameObject);
            }
            messageViews.Clear();
            ClearUserCount();
            Enable();
        }

        private void ClearUserCount()
        {
            userCountText.text = string.Empty;
        }

        public void SetUserCount(int userCount)
        {
            userCountText.text = userCount.ToString();
        }

        public void AddMessage(bool isObserver, string name, string message, int rank)
        {
            ChatMessageView messageView = GetMessageView(isObserver, name, message, rank);
            // worldPositionStays false keeps the prefab's local layout under the container.
            // SetAsLastSibling also moves a recycled row from the top to the bottom.
            messageView.transform.SetParent(messageContainer.transform, false);
            messageView.transform.SetAsLastSibling();
            messageViews.Add(messageView);
            // Normalised position 0 is the bottom of the scroll view, so the newest row comes into
            // view.
            messageContainerScrollRect.verticalNormalizedPosition = 0f;
        }

        private ChatMessageView GetMessageView(bool isObserver, string name, string message, int rank)
        {
            ChatMessageView messageView;
            // Recycling starts once 21 rows exist. The oldest row at index 0 is taken out here and
            // AddMessage adds it back at the end, so the count stays at 21.
            if (messageViews.Count > MESSAGE_HISTORY_COUNT)
            {
                messageView = messageViews[0];
                messageViews.RemoveAt(0);
            }
            else
            {
                GameObject newMessageView = GameObject.Instantiate(messagePrefab);
                messageView = newMessageView.GetComponent<ChatMessageView>();
            }

            // Init refills a reused row and restarts its fade, just as for a new one.
            messageView.Init(isObserver, name, message, rank);
           
            return messageView;
        }

        private void Disable()
        {
            exitButton.interactable = false;
            collapseButton.interactable = false;
            expandButton.interactable = false;
            chatButton.interactable = false;
        }

        private void Enable()
        {
            exitButton.interactable = true;
            collapseButton.interactable = true;
            expandButton.interactable = true;
            chatButton.interactable = true;
        }

        private void Collapse()
        {
            collapsed = true;

            userCount.SetActive(false);
            expandButton.gameObject.SetActive(true);
            Go.killAllTweensWithTarget(rectTransform);
            // Earlier slide tweens on the panel are killed first so only one tween drives
            // anchoredPosition. The slide runs on unscaled time.
            Go.to(rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(-width, 0)).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.BackOut));            
        }

        private void Expand()
        {
            collapsed = false;

            userCount.SetActive(true);
            expandButton.gameObject.SetActive(false);
            Go.killAllTweensWithTarget(rectTransform);
            Go.to(rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0)).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.BackOut));            
        }

        public void OnExitButtonClick()
        {
            // Only disables the buttons; Init is what enables them again.
            Disable();
        }

        public void OnCollapseButtonClick()
        {
            if(!collapsed)
            {
                Collapse();
            }
        }

        public void OnExpandButtonClick()
        {
            if (collapsed)
            {
                Expand();
            }
        }

        public void OnInputClick()
        {
            Disable();
            // The keyboard opens with the current input text so editing continues from it.
            OpenKeyboard(inputText.text);
        }

        public void OnChatButtonClick()
        {
            // A non-empty input is sent through OnChatInput and then cleared. An empty one opens
            // the keyboard instead of sending.
            if (!string.IsNullOrEmpty(inputText.text))
            {
                OnChatInput(inputText.text);
                inputText.text = string.Empty;
            }
            else
            {
                Disable();
                OpenKeyboard(string.Empty);
            }
        }

        private void OpenKeyboard(string text)
        {
            // positionY is taken before lifting so Update can put the panel back where it was.
            positionY = rectTransform.anchoredPosition.y;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, positionY + GetKeyboardHeight());
            // Arguments: default keyboard type, autocorrection on, multiline off.
            keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, true, false);                      
        }

        private void Update()
        {
            if(keyboard!= null && keyboard.done)
            {
                // An empty keyboard result leaves the input text as it was.
                if(keyboard.text.Length > 0)
                {
                    inputText.text = keyboard.text;
                }

                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, positionY);
                Enable();
                // Clearing the reference stops Update from handling the same keyboard again.
                keyboard = null;
            }
            else if(keyboard != null)
            {
                // The keyboard opens over several frames, so its height is read again each frame.
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, positionY + GetKeyboardHeight());
            }
        }

        /// <summary>
        /// Uses the Android Java bridge to get the Unity player's view and its visible display
        /// frame. The result is the screen height minus the visible frame height, e.g. 1920 − 1200
        /// = 720 pixels covered by the keyboard.
        /// </summary>
        public int GetKeyboardHeight()
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject view = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView");

                using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect"))
                {
                    view.Call("getWindowVisibleDisplayFrame", rect);
                    return Screen.height - rect.Call<int>("height");
                }
            }
        }

        private void OnDestroy()
        {            
        }
    }
}
