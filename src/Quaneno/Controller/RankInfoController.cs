/*
 * Builds the rank information screen and shows or hides it. On Initialise, Populate runs once over
 * every rank. For each rank it collects the selectable tactics whose unlock rank equals that rank
 * and wraps each one as a card using level-1 parameters. It then passes the rank and its cards to
 * the view. Activate takes a main menu camera snapshot and jumps the view to the user's fighter
 * rank. Closing clears that snapshot and hides the view.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using Zenject;
using Pellabex.IAP;

namespace Pellabex.Quaneno.Controller
{
	public class RankInfoController : Pellabex.UI.ControllerBase<RankInfoView>
	{
		#region Inject

		[Inject] Dictionary<string, SMTactic> smTactics;
		[Inject] Dictionary<string, SMRank> smRanks;
		[Inject] User user;

		[Inject] CameraController cameraController;

		#endregion

		#region Public members

		#endregion

		#region Private members

		#endregion

		#region Monobehaviour

		public override void Initialise()
		{
			base.Initialise();
			// Populate runs from Initialise rather than Activate, so rank items are added once per
			// Initialise and not again on each activation.
			Populate();

			view.Close += OnClose;
		}

		void OnClose(RankInfoView source)
		{
			cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
			view.Hide();
		}

		public override void Activate(object passthroughData, bool force)
		{
			cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();
			view.JumpToRank(user.Fighter.Rank);
		}

		void Populate()
		{
			foreach (var rankPair in smRanks)
			{
				SMRank smRank = rankPair.Value;
				List<TacticCard> tacticCards = new List<TacticCard>();

				// Rank 11 is still added to the view, but always with an empty card list.
				if (rankPair.Value.Rank != 11)
				{
					var unlockingTactics = smTactics.Values.Where(smt => smt.UnlockRank == smRank.Rank && smt.Selectable);
					foreach (var smTactic in unlockingTactics)
					{
						// Cards always show level-1 parameters, whatever level the user has
						// reached.
						SMTacticParameters smParams = TacticManager.GetTacticParameters(smTactic.Id, 1);
						TacticCard tacticCard = new TacticCard(smTactic,smParams,smTactic.Rarity,true);
						tacticCards.Add(tacticCard);
					}
				}

				view.AddRankItem(rankPair.Value,tacticCards);
			}
		}

		public override void Deactivate(bool force)
		{
		}
			
		#endregion
	}
}
