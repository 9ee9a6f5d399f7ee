/*
 * A radio button that swaps between selected and deselected backgrounds and reports clicks through
 * RadioButtonSelected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Pellabex.UI;

namespace Pellabex.Quaneno
{
	public class SelectionRadioButton : MonoBehaviour, IRadioButton, IPointerClickHandler
	{

		[SerializeField]
		private GameObject selectedBackground;

		[SerializeField]
		private GameObject deselectedBackground;

		public event RadioButtonSelectedEventHandler RadioButtonSelected;

		/// <summary>
		/// Starts false, so clicks are ignored until Enable is called.
		/// </summary>
		bool clickEnabled = false;

		/// <summary>
		/// Select and Deselect only change visuals and raise no event; the event fires only from a
		/// click.
		/// </summary>
		public void Select()
		{
			selectedBackground.gameObject.SetActive(true);
			deselectedBackground.gameObject.SetActive(false);
		}

		public void Deselect()
		{
			selectedBackground.gameObject.SetActive(false);
			deselectedBackground.gameObject.SetActive(true);
		}

		public void Disable()
		{
			clickEnabled = false;
		}

		public void Enable()
		{
			clickEnabled = true;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (clickEnabled && RadioButtonSelected != null)
			{
				RadioButtonSelected(this, true); //fire an event
			}
		}
	}
}
