using Pellabex.Quaneno.Model;
using Pellabex.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Shows a finished fight's result screen (opened by the fight with its FightResultData) and,
	/// on OK, goes on to the menu the kind of fight belongs to.
	/// </summary>
	public class FightResultController : ControllerBase<FightResultView>
	{
		[Inject]
		private ViewLauncher viewLauncher;

		private FightResultData data;

		public override void Activate(object passthroughData, bool force)
		{
			data = passthroughData as FightResultData;

			view.OnOKButton += View_OnOKButton;
			view.Populate(data);
		}

		public override void Deactivate(bool force)
		{
			view.OnOKButton -= View_OnOKButton;
		}

		private void View_OnOKButton()
		{
			viewLauncher.ChangeView(GetNextView(data.resultScreenType));
		}

		private static ViewType GetNextView(ResultScreenType resultScreenType)
		{
			switch (resultScreenType)
			{
				case ResultScreenType.Training:
					return ViewType.DojoPanel;
				case ResultScreenType.Tutorial:
				case ResultScreenType.MapVS:
				case ResultScreenType.MapScroller:
					return ViewType.MapView;
				case ResultScreenType.TournamentVS:
				case ResultScreenType.TournamentObserver:
				case ResultScreenType.TournamentReplay:
					return ViewType.TournamentView;
				default:
					return ViewType.MainMenu;
			}
		}
	}
}
