namespace Pellabex.UI
{
	/// <summary>
	/// Creates a popup from its data, for the PopupFactory.
	/// </summary>
	public interface IPopupViewFactory<TData>
	{
		void Create(TData data);
	}
}
