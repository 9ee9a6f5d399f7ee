/*
 * Runs the tactic detail view. Activation reads the card, source position and scroll offset from
 * the passed data and shows the card. The use button fires the use-tactic signal with that card.
 * The upgrade button opens the upgrade view if the user's soft currency covers the card's upgrade
 * cost, and otherwise shows an out-of-gold popup. Button handlers are hooked once in Initialise,
 * not on each activation.
 */
using Zenject;
using UnityEngine;
using Pellabex.Signals;
using Pellabex.UI;

namespace Pellabex.Quaneno.Controller
{
	public class TacticInfoController : ControllerBase<TacticInfoView>
	{
		[Inject]
		UseTacticSignal.Trigger useTacticTrigger;
		[Inject]
		UpgradeTacticNetworkCommand _upgradeTacticNetworkCommand;
		[Inject]
		PopupFactory popupFactory;
		[Inject]
		User user;
		[Inject]
		ViewLauncher viewLauncher;
		[Inject]
		MainViewChangedSignal.Trigger mainViewChangedTrigger;

		private TacticCard tacticCard;
		private Vector3 sourcePosition;
		private float scrollXPosition;

		public TacticInfoController ()
		{
		}

		public override void Activate( object passthroughData, bool force )
		{
			// passthroughData must be a TacticInfoView.Data; any other type makes the cast yield
			// null and the next line throws.
			TacticInfoView.Data data = passthroughData as TacticInfoView.Data;
			tacticCard = data.TacticCard;
			sourcePosition = data.SourcePosition;
			// The source position and scroll offset are only stored here, to be passed on
			// unchanged to the upgrade view.
			scrollXPosition = data.ScrollXPosition;
			view.SetCard( tacticCard );
		}


		public override void Deactivate( bool force )
		{
		}

		public override void Initialise ()
		{
			base.Initialise ();
			view.UseButtonClick += OnUseButtonClick;
			view.UpgradeButtonClick += OnUpgradeButtonClick;
		}

		void OnUpgradeButtonClick( TacticInfoView source )
		{
			view.Hide();

			if ( user.SoftCurrency >= tacticCard.UpgradeCost )
			{
				mainViewChangedTrigger.Fire( ViewType.DojoPanel, ViewType.MoveUpgradeView );
				MoveUpgradeView.Data passthroughData = new MoveUpgradeView.Data( sourcePosition, scrollXPosition, tacticCard );
				viewLauncher.ChangeView( ViewType.MoveUpgradeView, passthroughData, true );
			}
			else
			{
				popupFactory.CreatePopup( new OutOfCurrencyPopupView.Data( "gold", false ) );
			}
		}

		void OnUseButtonClick( TacticInfoView source )
		{
			useTacticTrigger.Fire( tacticCard );
			view.Hide();
		}
	}
}
