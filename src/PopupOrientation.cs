/// <summary>
/// Side of its source on which an info popup opens; the caret points back at the source.
/// </summary>
public enum PopupOrientation
{
	Up,
	Down,
	Left,
	Right
}
