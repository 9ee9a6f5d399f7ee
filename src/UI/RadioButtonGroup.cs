using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// Keeps one of its child radio buttons selected. Buttons are indexed in child order, hidden
	/// ones included; UpdateButtons picks up children added later.
	/// </summary>
	public class RadioButtonGroup : MonoBehaviour
	{
		public event Action<int> RadioButtonGroupChanged;

		private List<IRadioButton> buttons;

		private List<IRadioButton> Buttons
		{
			get
			{
				if (buttons == null)
				{
					UpdateButtons();
				}
				return buttons;
			}
		}

		public void UpdateButtons()
		{
			if (buttons != null)
			{
				foreach (IRadioButton button in buttons)
				{
					button.RadioButtonSelected -= OnRadioButtonSelected;
				}
			}

			buttons = new List<IRadioButton>();
			foreach (Transform child in transform)
			{
				IRadioButton button = child.GetComponent<IRadioButton>();
				if (button != null)
				{
					button.RadioButtonSelected += OnRadioButtonSelected;
					buttons.Add(button);
				}
			}
		}

		/// <summary>
		/// Selects the button at index and deselects the others; notify raises RadioButtonGroupChanged.
		/// </summary>
		public void SetActiveButton(int index, bool notify = true)
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (i == index)
				{
					Buttons[i].Select();
				}
				else
				{
					Buttons[i].Deselect();
				}
			}

			if (notify && RadioButtonGroupChanged != null)
			{
				RadioButtonGroupChanged(index);
			}
		}

		public void ShowIndex(int index)
		{
			Buttons[index].Show();
		}

		public void HideIndex(int index)
		{
			Buttons[index].Hide();
		}

		public void EnableAll()
		{
			foreach (IRadioButton button in Buttons)
			{
				button.Enable();
			}
		}

		public void DisableAll()
		{
			foreach (IRadioButton button in Buttons)
			{
				button.Disable();
			}
		}

		private void OnRadioButtonSelected(IRadioButton source, bool selected)
		{
			if (selected)
			{
				SetActiveButton(Buttons.IndexOf(source));
			}
		}
	}
}
