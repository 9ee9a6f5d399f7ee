/*
 * Opens a web view showing one of two pages when the watch button is clicked, and removes it when
 * the page sends a message back. Only one view is held at a time: a new click destroys the
 * previous view before creating another.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Bugeye {
public class BugeyeVideoItem : MonoBehaviour {
    public void OnWatchButtonClick() {
        if(webView != null) {
            Destroy(webView.gameObject);
        }
        webViewGO = new GameObject("WebView");
        webView = webViewGO.AddComponent<UniWebView>();
        webView.SetBackgroundColor(new Color(0f, 0f, 0f, 0.25f));

        // Random.value lies in [0, 1], so each page is picked about half the time.
        if(Random.value < 0.5) {
            webView.url = "http://www.studio.example/videos/youtube/youtubeVideo.html";
        }
        else {
            webView.url = "http://www.studio.example/videos/twitch/twitchVideo.html";
        }
        webView.OnReceivedMessage += OnWebViewReceivedMessage;
        webView.Load();
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    public void OnSubscribeButtonClick() {
    }

    private GameObject webViewGO;
    private UniWebView webView;

    void OnWebViewReceivedMessage(UniWebView webView, UniWebViewMessage message) {
        // Unsubscribing first means each view's handler runs once. The view is then hidden and its
        // GameObject destroyed.
        webView.OnReceivedMessage -= OnWebViewReceivedMessage;
        webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        if(webView != null) {
            Destroy(webView.gameObject);
        }
    }
}
}
