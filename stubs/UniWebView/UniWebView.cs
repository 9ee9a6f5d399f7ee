// Stand-in for UniWebView (2.x API): there is no web view here, so a load finishes on the next frame as failed
// and the view is never shown.
using System;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
	None,
	Top,
	Left,
	Bottom,
	Right
}

public struct UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

public struct UniWebViewMessage
{
	public string rawMessage;
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;

	public string url;
	public bool toolBarShow;
	public UniWebViewEdgeInsets insets;

	bool loading;

	public void SetBackgroundColor(Color color)
	{
	}

	public void Load()
	{
		loading = true;
	}

	public void LoadHTMLString(string htmlString, string baseUrl)
	{
	}

	/// <summary>
	/// Neither this nor Hide ever calls finishAction, unlike UniWebView, which calls it once the
	/// show or hide transition ends.
	/// </summary>
	public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
	{
	}

	public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
	{
	}

	void Update()
	{
		if (!loading) return;
		loading = false;
		OnLoadComplete?.Invoke(this, false, "No web view on this platform: " + url);
	}
}
