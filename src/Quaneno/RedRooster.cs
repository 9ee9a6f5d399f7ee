/*
 * Shows a badge image and count when RoosterManager reports a rooster for any of the configured
 * menu types, and hides both otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class RedRooster : MonoBehaviour
	{
		public RoosterMenuType[] roosterMenuTypes;
		
		[SerializeField] private Image roosterImage;
		[SerializeField] private TextMeshProUGUI roosterNumber;

		void Start()
		{
			CheckForRooster();
		}

		public void Show()
		{
			if (!roosterImage.enabled)
			{
				roosterImage.enabled = true;
			}

			// The number label is optional; the image is not.
			if (roosterNumber != null)
			{
				// The count is the sum over every configured menu type.
				roosterNumber.text = GetRoosterAmount().ToString();
				roosterNumber.enabled = true;
			}
		}

		public void Hide()
		{
			if (roosterImage.enabled)
			{
				roosterImage.enabled = false;
			}
			if (roosterNumber != null)
			{
				roosterNumber.enabled = false;
			}
		}
		
		/// <summary>
		/// Runs once on Start; callers re-run it to refresh. The first type that has a rooster is
		/// enough to show the badge.
		/// </summary>
		public void CheckForRooster()
		{
			foreach (var roosterMenuType in roosterMenuTypes)
			{
				if (RoosterManager.HasRooster(roosterMenuType.ToString()))
				{
					Show();
					return;
				}
			}
			
			Hide();
		}
		
		int GetRoosterAmount()
		{
			int amount = 0;
			foreach (var roosterMenuType in roosterMenuTypes)
			{
				amount += RoosterManager.GetRoosterAmount(roosterMenuType.ToString());
			}
			return amount;
		}
	}
	
}
