namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Network client connection lifecycle states, starting from Initial at zero.
	/// </summary>
	public enum NetworkClientState
	{
		Initial,
		Connecting,
		Connected,
		Disconnected,
		Reconnecting,
		Closing
	}
}
