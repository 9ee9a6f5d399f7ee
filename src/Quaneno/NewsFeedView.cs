using System.Collections.Generic;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// News feed screen: one item shown large and every item as a small entry below. Tapping a
	/// small entry raises NewsItemThumbnailSelected, the large item's action NewsItemSelected.
	/// </summary>
	public class NewsFeedView : ViewBase
	{
		public delegate void NewsItemEventHandler(NewsItem newsItem);

		public event CloseButtonClickEventHandler<NewsFeedView> CloseSelected;
		public event NewsItemEventHandler NewsItemSelected;
		public event NewsItemEventHandler NewsItemThumbnailSelected;

		[SerializeField] private NewsItemViewLarge largeNewsItem;
		[SerializeField] private Transform smallNewsItemContainer;

		[Inject] private NewsItemViewSmall.Factory smallNewsItemFactory;

		/// <summary>
		/// Keyed by item id, so a feed filled again reuses its entries in the new order.
		/// </summary>
		private Dictionary<string, NewsItemViewSmall> smallNewsItems = new Dictionary<string, NewsItemViewSmall>();
		private bool handlersAdded;

		public override ViewType ViewType { get { return ViewType.NewsFeed; } }

		public class Factory : GameObjectFactory<NewsFeedView>, IViewFactory
		{
			[Inject("UpperLayer")]
			private IViewContainer parent;

			public override NewsFeedView Create()
			{
				NewsFeedView view = base.Create();
				parent.SetActiveView(view);
				return view;
			}

			public IView Build()
			{
				return Create();
			}
		}

		/// <summary>
		/// The item shown large counts as read.
		/// </summary>
		public void UpdateLargeNewsItem(NewsItem newsItem)
		{
			if (!handlersAdded)
			{
				largeNewsItem.NewsItemSelected += LargeNewsItem_NewsItemSelected;
				handlersAdded = true;
			}

			largeNewsItem.Initialise(newsItem);
			newsItem.MarkRead();
		}

		public void AddSmallNewsItem(NewsItem newsItem)
		{
			NewsItemViewSmall itemView;
			if (!smallNewsItems.TryGetValue(newsItem.Id, out itemView))
			{
				itemView = smallNewsItemFactory.Create();
				itemView.transform.SetParent(smallNewsItemContainer, false);
				itemView.NewsItemSelected += SmallNewsItem_NewsItemSelected;
				smallNewsItems.Add(newsItem.Id, itemView);
			}

			itemView.Initialise(newsItem);
			itemView.transform.SetAsLastSibling();
		}

		private void LargeNewsItem_NewsItemSelected(NewsItemViewBase source)
		{
			if (NewsItemSelected != null)
			{
				NewsItemSelected(source.NewsItem);
			}
		}

		private void SmallNewsItem_NewsItemSelected(NewsItemViewBase source)
		{
			if (NewsItemThumbnailSelected != null)
			{
				NewsItemThumbnailSelected(source.NewsItem);
			}
		}

		public void OnCloseClick()
		{
			if (CloseSelected != null)
			{
				CloseSelected(this);
			}
		}
	}
}
