/*
 * The signature of IRadioButton.RadioButtonSelected; RadioButtonGroup changes the selection only
 * when selected is true.
 */
namespace Pellabex.UI
{
	public delegate void RadioButtonSelectedEventHandler(IRadioButton source, bool selected);
}
