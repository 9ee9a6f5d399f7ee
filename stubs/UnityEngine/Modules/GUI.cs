// Stand-in for UnityEngine's immediate-mode GUI (plain: nothing is drawn and no button is ever pressed).
namespace UnityEngine
{
	public static partial class GUI
	{
		public static bool Button(Rect position, string text) => false;
		public static void Label(Rect position, string text) { }
	}

	public static partial class GUILayout
	{
		public static bool Button(string text) => false;
	}
}
