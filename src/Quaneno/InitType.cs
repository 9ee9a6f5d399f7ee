namespace Pellabex.Quaneno
{
	/// <summary>
	/// Initialisation types: Default, or adding, using, or resolving conflicting platform
	/// credentials.
	/// </summary>
	public enum InitType
	{
		Default,
		AddPlatformCredentials,
		InitWithPlatformCredentials,
		ResolvePlatformCredentialConflict
	}
}
