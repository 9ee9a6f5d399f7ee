using System;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// An inbox message. Each text has a localized field and an English field.
	/// </summary>
	[Serializable]
	public class UserMessageData
	{
		//message type
		public string type;

		//the locale message title
		public string titleLocale;

		//the english message title
		public string title;

		//the locale message content
		public string contentLocale;

		//the english message content
		public string content;

		//the locale action text
		public string actionLocale;

		//the english action text
		public string action;

		//the DLS link for the action
		public string dlsCall;

		//unused static model asset, replaced with thumbnail image
		public string smImage;

		//local image to be used instead of a static model asset
		public string image;

		//date this message was created, AKA when the event happened
		public string creationDate;
	}
	/// <summary>
	/// The inbox as one array.
	/// </summary>
	[Serializable]
	public class GetMessagesMessage
	{
		public UserMessageData[] messages;
	}
}
