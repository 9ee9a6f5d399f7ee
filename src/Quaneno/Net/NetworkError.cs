namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Network errors: None at zero, or ConnectionRefused at one.
	/// </summary>
	public enum NetworkError
	{
		None,
		ConnectionRefused,
	}
}
