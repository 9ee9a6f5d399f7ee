namespace Evtavan.Protocols.Websockets
{
	/// <summary>What a WebsocketConnection raises: whole messages, single frames, or both.</summary>
	public enum WebsocketMode
	{
		MESSAGE,
		FRAME,
		BOTH
	}
}
