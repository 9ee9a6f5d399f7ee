using UnityEngine;

namespace Pellabex.Bugeye
{
	/// <summary>
	/// Sits on the video panel; ViewUtils keeps it to show the panel again.
	/// </summary>
	public class BugeyeManager : MonoBehaviour
	{
		public void Show()
		{
			gameObject.SetActive(true);
			transform.SetAsLastSibling();
		}
	}
}
