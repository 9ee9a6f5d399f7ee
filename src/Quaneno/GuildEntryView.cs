/*
 * Fills one guild list row from a GuildData and tells subscribers the row's guild id when it is
 * clicked. Init must run before OnClick, because the click handler reads the stored guild data to
 * get the id. Enable and Disable only change whether the button accepts input.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class GuildEntryView : MonoBehaviour
	{
		public delegate void OnSelectEventHandler(int guildId);

		[SerializeField]
		private Button button;

		[SerializeField]
		private GuildBadgeView guildBadge;

		[SerializeField]
		private TextMeshProUGUI textName;

		[SerializeField]
		private TextMeshProUGUI textUserCount;

		[SerializeField]
		private Image rankIcon;

		[SerializeField]
		private TextMeshProUGUI rankNumber;

		[SerializeField]
		private TextMeshProUGUI textUserCountLabel;

		private GuildData guildData;

		public event OnSelectEventHandler OnSelect;

		public void Init(GuildData guildData)
		{
			this.guildData = guildData;
			guildBadge.Init(guildData.badgeBackground, guildData.badgeForeground, guildData.badgeBackgroundDye0, guildData.badgeBackgroundDye1, guildData.badgeForegroundDye);
			textName.text = guildData.name;
			// Shows the member count against the shared cap, so 12 members reads as "12/" followed
			// by GuildPanelController.GuildMaxUsers.
			textUserCount.text = $"{guildData.userCount}/{GuildPanelController.GuildMaxUsers}";
			GuildPanelView.SetRankIcon(guildData.rank, rankIcon);
			rankNumber.text = guildData.rank.ToString();
			textUserCountLabel.SetLocale("Members");
		}

		public void Disable()
		{
			button.interactable = false;
		}

		public void Enable()
		{
			button.interactable = true;
		}

		public void OnClick()
		{
			// Skips raising the event when nothing is subscribed, since invoking a null delegate
			// would throw.
			if (this.OnSelect != null)
			{
				this.OnSelect(guildData.id);
			}
		}
	}
}
