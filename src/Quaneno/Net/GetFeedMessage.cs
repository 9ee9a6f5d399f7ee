using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// One news feed entry. Each text has a localized field and a matching English "En" field.
	/// </summary>
	[Serializable]
	public class FeedData
	{
		public string id;
		public int order;
		public string type;
		public string startDate;

		//unused static model asset, replaced with thumbnail image
		public string staticModelThumbnail;

		//local thumbnail image to be used instead of a static model asset
		public string thumbnail;

		//unused static model asset, replaced with image
		public string staticModelImage;

		//local image to be used instead of a static model asset
		public string image;

		public string title;
		public string titleEn;

		public string content;
		public string contentEn;

		public string action;
		public string actionEn;

		/// <summary>
		/// Kept as a string; nothing in this class parses it.
		/// </summary>
		public string tournamentStartDate; //date of the associated tournament, if any, used to count the days left

		public string qualifiersTitle;
		public string qualifiersContent;
		public string dLSCall;

	}

	/// <summary>
	/// The feed is sent as one array of entries.
	/// </summary>
	[Serializable]
	public class GetFeedMessage
	{
		public FeedData[] feedItems;
	}
}
