/*
 * Serializable payload holding a url string, a content string and an integer offset.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class WebViewMessage
	{
		public string url;
		public string content;
		public int offset;
	}
}
