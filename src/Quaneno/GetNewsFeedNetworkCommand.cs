using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Ask the server for the global NewsFeed
	/// </summary>
	public class GetNewsFeedNetworkCommand : NetworkCommand { }
}
