/*
 * Shows a "new" label for one item in a menu and clears it. Clearing removes the item's entry from
 * RoosterManager. When no entry is left for that menu type, it fires the injected refresh signal.
 */
using TMPro;
using UnityEngine;
using Pellabex.Signals;
using Pellabex.Quaneno.Installers;
using Zenject;

namespace Pellabex.Quaneno
{
	public class NewRooster : MonoBehaviour
	{
		public string ItemId { get; private set; }

		[SerializeField] private TextMeshProUGUI newText;
		[Inject] private RefreshRoostersSignal.Trigger refreshRoostersTrigger;

		private RoosterMenuType roosterMenuType;

		private void Start()
		{
			// Fills the injected trigger field, so Remove must not run before Start.
			GlobalCompositionHelper.Inject(this);
		}

		public void Init(RoosterMenuType roosterMenuType, string itemId)
		{
			newText.SetLocale("new_label");
			ItemId = itemId;
			this.roosterMenuType = roosterMenuType;
			// The label is visible only while RoosterManager holds an entry for this item.
			newText.enabled = RoosterManager.HasRooster(itemId);
		}

		public void Remove()
		{
			// The visible label marks an uncleared entry, so repeated calls remove it and fire the
			// signal at most once.
			if (newText.enabled)
			{
				RoosterManager.RemoveNewRooster(roosterMenuType, ItemId);
				newText.enabled = false;
				CheckForRoosterRefresh();
			}
		}

		private void CheckForRoosterRefresh()
		{
			// Checks using the menu type's name as the key.
			var hasNewRooster = RoosterManager.HasRooster(roosterMenuType.ToString());

			if (!hasNewRooster)
			{
				refreshRoostersTrigger.Fire();
			}
		}
	}
}
