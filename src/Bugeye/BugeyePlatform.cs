/*
 * Video platforms selectable here, with None as the zero default value.
 */
namespace Pellabex.Bugeye
{
	public enum BugeyePlatform
	{
		None,
		Youtube,
		Twitch,
		Facebook
	}
}
