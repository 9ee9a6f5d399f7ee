using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// A news item in the feed's list: thumbnail and title. Tapping it raises NewsItemSelected.
	/// </summary>
	public class NewsItemViewSmall : NewsItemViewBase
	{
		[SerializeField] private Image thumbnailImage;
		[SerializeField] private TextMeshProUGUI titleText;

		public class Factory : GameObjectFactory<NewsItemViewSmall>
		{
		}

		protected override void Initialise()
		{
			titleText.text = NewsItem.Title;

			EnableLoadingSpinner(true);
			NewsItem.RequestThumbnailImage(sprite =>
			{
				thumbnailImage.sprite = sprite;
				EnableLoadingSpinner(false);
			});
		}

		public void OnClick()
		{
			OnNewsItemSelected();
		}
	}
}
