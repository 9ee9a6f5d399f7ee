using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The news item shown large at the top of the feed: image, title, content and an action
	/// button that raises NewsItemSelected.
	/// </summary>
	public class NewsItemViewLarge : NewsItemViewBase
	{
		[SerializeField] private Image image;
		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI contentText;
		[SerializeField] private TextMeshProUGUI actionText;

		protected override void Initialise()
		{
			titleText.text = NewsItem.Title;
			contentText.text = NewsItem.Content;
			actionText.text = NewsItem.Action;

			EnableLoadingSpinner(true);
			NewsItem.RequestImage(sprite =>
			{
				image.sprite = sprite;
				EnableLoadingSpinner(false);
			});
		}

		public void OnActionClick()
		{
			OnNewsItemSelected();
		}
	}
}
