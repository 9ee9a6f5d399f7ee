namespace Pellabex.UI
{
	/// <summary>
	/// Holds the menu's main panels and shows one at a time, like a modal container; the panel
	/// shown is told when it is in place (a frame on, once it has updated while shown).
	/// </summary>
	public class MenuViewManager : ModalViewContainer
	{
		public override void SetActiveView(INavigableObject view)
		{
			base.SetActiveView(view);

			ViewBase panel = view as ViewBase;
			if (panel != null)
			{
				Pellabex.Utils.CoroutineManager.Instance.DelayFrame(panel.MenuTweenComplete);
			}
		}
	}
}
