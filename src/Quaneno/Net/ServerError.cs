namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Kind of an Error reply. Undefined is also what the client reports itself when a request
	/// times out or the connection drops.
	/// </summary>
	public enum ServerError
	{
		Undefined = 0,
		Server = 1,
		Command = 2,
		Flow = 3
	}
}
