/*
 * Raises OnClick when Click is called, doing nothing if no handler is subscribed.
 */
using UnityEngine;

public class MapInfoPlayButton : MonoBehaviour
{
	public delegate void ClickHandler();
	public event ClickHandler OnClick;

	private void Start()
	{

	}

	private void Update()
	{

	}

	public void Click()
	{
		if (OnClick != null)
		{
			OnClick();
		}
	}
}
