using System.Collections.Generic;
using Pellabex.UI;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The main menu's row of crate slots (embedded in the main menu panel). Each crate is placed in
	/// the slot its reward was given.
	/// </summary>
	public class CapsuleListView : ViewBase
	{
		[SerializeField]
		private RectTransform[] capsuleSlots;

		private readonly List<CapsuleView> capsules = new List<CapsuleView>();

		public override ViewType ViewType
		{
			get { return ViewType.CapsuleListView; }
		}

		public void ClearCapsules()
		{
			foreach (CapsuleView capsule in capsules)
			{
				Destroy(capsule.gameObject);
			}
			capsules.Clear();
		}

		public void EnableSlots()
		{
			foreach (RectTransform slot in capsuleSlots)
			{
				slot.gameObject.SetActive(true);
			}
		}

		public void AddCapsule(int slotIndex, CapsuleView capsule)
		{
			capsule.transform.SetParent(capsuleSlots[slotIndex], false);
			capsule.transform.localPosition = Vector3.zero;
			capsule.transform.localScale = Vector3.one;
			capsules.Add(capsule);
		}

		public RectTransform GetCapsuleSlot(int slotIndex)
		{
			return capsuleSlots[slotIndex];
		}

		/// <summary>
		/// Hides the crate in a slot while its icon flies in after a fight; RevealHidden shows it
		/// again when the flight ends.
		/// </summary>
		public void HideIconAt(int slotIndex)
		{
			foreach (CapsuleView capsule in capsules)
			{
				if (capsule.transform.parent == capsuleSlots[slotIndex])
				{
					capsule.Hide();
				}
			}
		}

		public void RevealHidden()
		{
			foreach (CapsuleView capsule in capsules)
			{
				if (capsule.IsHidden)
				{
					capsule.Reveal();
				}
			}
		}
	}
}
