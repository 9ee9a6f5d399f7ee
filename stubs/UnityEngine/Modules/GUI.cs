// Stand-in for UnityEngine's immediate-mode GUI (plain: nothing is drawn; a button is pressed only when the host presses
// it by its label, Player.PressGUI).
namespace UnityEngine
{
	public static partial class GUI
	{
		internal static string pressed;

		public static bool Button(Rect position, string text) => text == pressed;
		public static void Label(Rect position, string text) { }
	}

	public static partial class GUILayout
	{
		public static bool Button(string text) => text == GUI.pressed;
	}
}
