/*
 * Displays a row of rank stars using one of three layouts chosen by the star count, and animates
 * single stars on request. Initialize sets the layout and filled stars without animation. ShowStar
 * and HideStar play one star's animation and relay its finish to OnStarAnimationFinished, which
 * RankResultsPanel uses to advance its steps.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class RankStarPanel : MonoBehaviour
	{

		[SerializeField] private GameObject threeStarContainer;

		[SerializeField] private RankStarIconView[] threeRankStars;

		[SerializeField] private GameObject fourStarContainer;

		[SerializeField] private RankStarIconView[] fourRankStars;

		[SerializeField] private GameObject fiveStarContainer;

		[SerializeField] private RankStarIconView[] fiveRankStars;

		/// <summary>
		/// Holds the active layout's stars; indices passed to ShowStar and HideStar refer to this
		/// array.
		/// </summary>
		private RankStarIconView[] rankStars;

        private const float STAR_APPEAR_DELAY	= 0.5f;
        private const float END_STAR_Y			= 10f;
		private const float MIDDLE_STAR_Y	= -50f;

		private int maxStars;
		private int starsShown;

		public delegate void StarAnimationFinishedEventHandler();
		public event StarAnimationFinishedEventHandler OnStarAnimationFinished;

		public void Initialize(int maxStars, int starsShown)
		{
			this.maxStars = maxStars;
			this.starsShown = starsShown;

			DetermineStarPanel();
			ShowStars();
		}

		private void DetermineStarPanel()
		{
			threeStarContainer.SetActive(false);
			fourStarContainer.SetActive(false);
			fiveStarContainer.SetActive(false);

			switch (maxStars)
			{
				case 3:
					threeStarContainer.SetActive(true);
					rankStars = threeRankStars;
					break;
				case 4:
					fourStarContainer.SetActive(true);
					rankStars = fourRankStars;
					break;
				case 5:
					fiveStarContainer.SetActive(true);
					rankStars = fiveRankStars;
					break;
				// Any other count, including 0 at top rank, hides every layout and keeps the last
				// star array, or an empty one if none was set yet. ShowStars then runs on that array
				// with every star inactive.
				default:
					if (rankStars == null)
					{
						rankStars = new RankStarIconView[0];
					}
					return;
			}
		}

		/// <summary>
		/// Stars past maxStars are deactivated; those below starsShown appear filled immediately,
		/// and the rest show empty.
		/// </summary>
		private void ShowStars()
		{
			for (int i = 0; i < rankStars.Length; i++)
			{
				rankStars[i].gameObject.SetActive(i < maxStars);
				if (i < starsShown)
				{
					rankStars[i].ShowStar(1f);
				}else
				{
					rankStars[i].HideStar();
				}
			}
		}

		public void ShowStar(int index)
		{
			// Subscribes per call and unsubscribes in the handler, so each played animation raises
			// OnStarAnimationFinished once.
			rankStars[index].OnAnimationFinished += RankStarPanel_OnAnimationFinished;
			rankStars[index].BuildShowAnimation().play();
		}
		public void HideStar(int index)
		{
			rankStars[index].OnAnimationFinished += RankStarPanel_OnAnimationFinished;
			rankStars[index].BuildHideAnimation().play();
		}

		/// <summary>
		/// The star passes itself, so the handler can detach from the right view.
		/// </summary>
		private void RankStarPanel_OnAnimationFinished(RankStarIconView source)
		{
			source.OnAnimationFinished -= RankStarPanel_OnAnimationFinished;
			if (OnStarAnimationFinished != null)
			{
				OnStarAnimationFinished();
			}
		}

		public void HideAllStars()
		{
			for (int i = 0; i < rankStars.Length; i++)
			{
				rankStars[i].HideStar();
			}
		}
	}
}
