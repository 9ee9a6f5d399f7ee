using System.Collections.Generic;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The news items fetched so far (one instance for the session).
	/// </summary>
	public class NewsFeedModel
	{
		public List<NewsItem> NewsItems { get; private set; }

		public NewsFeedModel()
		{
			NewsItems = new List<NewsItem>();
		}

		public void AddNewsItem(NewsItem newsItem)
		{
			NewsItems.Add(newsItem);
		}

		public int UnreadItemsCount
		{
			get { return NewsItems.FindAll(item => !item.Read).Count; }
		}
	}
}
