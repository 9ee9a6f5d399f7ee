using System;
using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// One news feed entry, built from the server's FeedData. Texts fall back to their English
	/// field when the localised one is empty. Dates are server UTC.
	/// </summary>
	public class NewsItem
	{
		private const string READ_KEY_PREFIX = "news_read_";

		private FeedData data;
		private Sprite thumbnail;
		private Sprite image;

		public NewsItem(FeedData data)
		{
			this.data = data;
			TournamentStartDate = String.IsNullOrEmpty(data.tournamentStartDate) ? DateTime.MinValue : DateTime.Parse(data.tournamentStartDate).ToUniversalTime();
		}

		public string Id { get { return data.id; } }
		public int Order { get { return data.order; } }
		public string DLSCall { get { return data.dLSCall; } }
		public DateTime TournamentStartDate { get; private set; }
		public string QualifiersTitle { get { return data.qualifiersTitle; } }
		public string QualifiersContent { get { return data.qualifiersContent; } }
		public string Title { get { return String.IsNullOrEmpty(data.title) ? data.titleEn : data.title; } }
		public string Content { get { return String.IsNullOrEmpty(data.content) ? data.contentEn : data.content; } }
		public string Action { get { return String.IsNullOrEmpty(data.action) ? data.actionEn : data.action; } }

		/// <summary>
		/// Read marks are kept per item id in PlayerPrefs, so they survive restarts.
		/// </summary>
		public bool Read
		{
			get { return PlayerPrefs.GetInt(READ_KEY_PREFIX + Id, 0) == 1; }
		}

		public void MarkRead()
		{
			PlayerPrefs.SetInt(READ_KEY_PREFIX + Id, 1);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// The images are local assets named by the feed; each is loaded once and kept.
		/// </summary>
		public void RequestThumbnailImage(Action<Sprite> callback)
		{
			if (thumbnail == null)
			{
				thumbnail = AssetManager.GetUnityAsset<Sprite>(data.thumbnail);
			}
			callback(thumbnail);
		}

		public void RequestImage(Action<Sprite> callback)
		{
			if (image == null)
			{
				image = AssetManager.GetUnityAsset<Sprite>(data.image);
			}
			callback(image);
		}
	}
}
