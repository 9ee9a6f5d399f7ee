namespace Pellabex.Quaneno
{
	/// <summary>
	/// Static model entries expose only a string Id.
	/// </summary>
	public interface IStaticModel
	{
		string Id { get; }
	}
}
