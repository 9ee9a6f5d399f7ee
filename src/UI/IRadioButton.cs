namespace Pellabex.UI
{
	/// <summary>
	/// A button of a RadioButtonGroup; it reports clicks and the group decides the selection.
	/// </summary>
	public interface IRadioButton
	{
		event RadioButtonSelectedEventHandler RadioButtonSelected;

		void Select();

		void Deselect();

		void Enable();

		void Disable();

		void Show();

		void Hide();
	}
}
