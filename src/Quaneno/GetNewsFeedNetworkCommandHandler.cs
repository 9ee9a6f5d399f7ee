/*
 * Requests the news feed from the server and merges the reply into the injected news feed model.
 * Execute sends the request, and both success command properties name GetFeed. OnComplete adds
 * only items whose ids are new, re-sorts the whole list by Order, and then hands off to the base
 * handler.
 */
using System;
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class GetNewsFeedNetworkCommandHandler : NetworkCommandHandler
    {
        [Inject]
        NewsFeedModel newsFeedModel;

        protected override ServerCommand successServerCommand
        {
            get 
            {
                return ServerCommand.GetFeed;
            }
        }

        protected override ClientCommand successClientCommand 
        {
            get 
            {
                return ClientCommand.GetFeed;
            }
        }

        public override void Execute ()
        {
            NetworkManager.SendGetFeedMessage();
        }

        protected override void OnComplete(ServerCommand command, object data)
        {
            GetFeedMessage messageData = data as GetFeedMessage;
            // A null or non-GetFeedMessage payload only logs an error and leaves the model
            // unchanged.
            if (messageData == null)
            {
                Debug.LogError("GetNewsFeedNetworkCommand: Message data missing");
            }
            else
            {
                foreach (FeedData feedItem in messageData.feedItems)
                {
                    // Matching on id keeps repeated fetches from adding the same item twice.
                    if (newsFeedModel.NewsItems.Find(item => item.Id == feedItem.id) != null)
                    {
                        continue;
                    }

                    newsFeedModel.AddNewsItem(new NewsItem(feedItem));
                }

                // Sorts ascending by Order, so Orders 3, 1, 2 become 1, 2, 3, and equal Orders
                // compare as 0.
                newsFeedModel.NewsItems.Sort(delegate(NewsItem a, NewsItem b) 
                    {
                        if (a.Order < b.Order)
                        {
                            return -1;
                        }

                        if (a.Order > b.Order)
                        {
                            return 1;
                        }

                        return 0;
                    });
            }

            // Runs on both branches, including after the error path.
            base.OnComplete(command, data);
        }
    }
}
