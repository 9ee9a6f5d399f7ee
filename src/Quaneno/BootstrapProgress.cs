namespace Pellabex.Quaneno
{
	/// <summary>
	/// Bootstrap stages with None at zero; with Localisation added, Tactics is 5 here, so casting
	/// to or from BootstrapError shifts same-named members.
	/// </summary>
	public enum BootstrapProgress
	{
		None,

		Genuinity,

		Config,
		StaticModel,
		Localisation,
		Tactics,
		Assets,

		Network,
		Platform
	}
}
