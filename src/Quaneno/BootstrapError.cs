/*
 * Bootstrap error kinds, with None at zero; Tactics is 4 here.
 */
namespace Pellabex.Quaneno
{
	public enum BootstrapError
	{
		None,

		Genuinity,

		Config,
		StaticModel,
		Tactics,
		Assets,

		Network,
		Platform,
		ClientVersion
	}
}
