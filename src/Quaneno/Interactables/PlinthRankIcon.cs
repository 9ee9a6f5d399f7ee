using Pellabex.Signals;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Pellabex.Quaneno.Interactables
{
	/// <summary>
	/// The rank icon on the main menu fighter's plinth. Tapping it asks for the rank view
	/// (MainMenuController hides the menu and shows the rank info list).
	/// </summary>
	public class PlinthRankIcon : MonoBehaviour, IPointerClickHandler
	{
		[Inject]
		private OpenRankViewSignal.Trigger openRankViewTrigger;

		public void OnPointerClick(PointerEventData eventData)
		{
			openRankViewTrigger.Fire();
		}
	}
}
