/*
 * Shows a row of three, four or five rank stars and fills the first starsToShow of them; any other
 * slot count hides all rows.
 */
using Pellabex.Quaneno;
using ModestTree;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class MenuRankStarsView : MonoBehaviour
	{
		[SerializeField]
		private GameObject threeStarContainer;
		[SerializeField]
		private MenuRankStar[] threeRankStars;
		[SerializeField]
		private GameObject fourStarContainer;
		[SerializeField]
		private MenuRankStar[] fourRankStars;
		[SerializeField]
		private GameObject fiveStarContainer;
		[SerializeField]
		private MenuRankStar[] fiveRankStars;
		
		#region Public Methods
		
		/// <summary>
		/// The slot count is the point gap between the user's rank and the rank numbered one lower,
		/// and the stars are the user's points above the current rank's threshold. For example,
		/// thresholds 100 and 104 with 102 points give 4 slots and 2 stars. Rank 1 or below gives
		/// SetStars(0,0), which hides every row.
		/// </summary>
		public void Initialize(SMRank smRank, int rankPoints)
		{
			var currentFighterRank = (SMRank) StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);
			if(currentFighterRank.Rank > 1)
			{
				var nextFighterRank = (SMRank) StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank - 1);
				
				var rankPointDif = nextFighterRank.Points - currentFighterRank.Points;
				var numRankPoints = Global.User.Fighter.RankPoints - currentFighterRank.Points;

				SetStars(rankPointDif, numRankPoints);
			}
			else
			{
				SetStars(0,0);
			}
		}
		
		public void Initialize(int starSlots, int starsToShow)
		{
			SetStars(starSlots, starsToShow);
		}

		#endregion
	
		#region Private Methods

		private void SetStars(int numSlots, int starsToShow)
		{
			threeStarContainer.SetActive(false);
			fourStarContainer.SetActive(false);
			fiveStarContainer.SetActive(false);

			MenuRankStar[] stars;

			switch(numSlots)
			{
				case 3:
					threeStarContainer.SetActive(true);
					stars = threeRankStars;
					break;
				case 4:
					fourStarContainer.SetActive(true);
					stars = fourRankStars;
					break;
				case 5:
					fiveStarContainer.SetActive(true);
					stars = fiveRankStars;
					break;
				default:
					return;
			}
			
			// Stars at an index below starsToShow are shown; a negative starsToShow hides all of
			// them, and one at or above the length shows all.
			for (var i = 0; i < stars.Length; i++)
			{
				if (i + 1 <= starsToShow)
				{
					stars[i].Show();
				}
				else
				{
					stars[i].Hide();
				}
			}
		}

		#endregion
	}
}
