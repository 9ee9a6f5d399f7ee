/*
 * Runs the news feed screen. Initialise wires up view events and registers a "NewsFeed.Close"
 * action with DLSManager, and Destroyed undoes both. The first activation populates straight from
 * the model, while later activations fetch through the network command and populate in its
 * callback. Populate sorts items by ascending Order, shows the first one as the large item and
 * adds every item as a small one. Selecting a thumbnail swaps the large item, and selecting an
 * item runs its DLS call.
 */
using System;
using System.Collections.Generic;
using Pellabex.DLS;
using Pellabex.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	public class NewsFeedController : Pellabex.UI.ControllerBase<NewsFeedView>
	{
		#region Inject

		[Inject] ViewLauncher viewLauncher;
		[Inject] GetNewsFeedNetworkCommand getNewsFeedNetworkCommand;
		[Inject] NewsFeedModel newsFeedModel;

		#endregion

		#region Private members

		/// <summary>
		/// Lets the first activation skip the network fetch.
		/// </summary>
		private bool firstActivation = true;

		#endregion

		#region ViewControllerBase

		public override void Initialise()
		{
			base.Initialise();

			view.CloseSelected += OnCloseSelected;
			view.NewsItemSelected += OnNewsItemSelected;
			view.NewsItemThumbnailSelected += OnNewsItemThumbnailSelected;

			DLSManager.RegisterAction("NewsFeed.Close", Close);
		}

		public override void Destroyed()
		{
			base.Destroyed();

			view.CloseSelected -= OnCloseSelected;
			view.NewsItemSelected -= OnNewsItemSelected;
			view.NewsItemThumbnailSelected -= OnNewsItemThumbnailSelected;

			DLSManager.Unregister("NewsFeed.Close");
		}

		public override void Activate(object passthroughData, bool force)
		{
			if (!firstActivation)
			{
				// Populate runs only when the command invokes its callback.
				getNewsFeedNetworkCommand.Execute(obj => Populate(), null);
			}
			else
			{
				Populate();
			}

			if (firstActivation)
			{
				firstActivation = false;
			}
		}

		public override void Deactivate(bool force)
		{
		}

		private void Populate()
		{
			// Sort reorders, in place, the list instance that NewsItems returns.
			List<NewsItem> items = newsFeedModel.NewsItems;

			// Sort NewsItems into ascending  order
			items.Sort(delegate (NewsItem a, NewsItem b)
			{
				// Equal Order values return 0; List.Sort is unstable, so such ties may come out in
				// any order.
				if (a.Order < b.Order)
					return -1;
				if (a.Order > b.Order)
					return 1;
				else
					return 0;
			});

			// An empty list leaves the large item unchanged and adds no small items.
			if (items.Count > 0)
			{
				view.UpdateLargeNewsItem(items[0]);
			}

			// The first item appears as the large item and also as a small item.
			for (int i = 0; i < items.Count; i++)
			{
				NewsItem newsItem = items[i];
				view.AddSmallNewsItem(newsItem);
			}
		}

		void OnNewsItemThumbnailSelected (NewsItem newsitem)
		{
			view.UpdateLargeNewsItem(newsitem);
		}

		void OnNewsItemSelected(NewsItem newsitem)
		{
			DLSManager.ProcessDLSCall(newsitem.DLSCall);
		}

		private void OnCloseSelected(NewsFeedView source)
		{
			Close();
		}

		private void Close()
		{
			viewLauncher.ChangeView(ViewType.MainMenu);
		}

		#endregion
	}
}
