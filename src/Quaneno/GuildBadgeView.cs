using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Draws a guild badge from its five indexes. Each index is a position in the list of
	/// SMGuildBadge models of one Type, in the order the static model yields them (the same order
	/// EditGuildBadgeView builds its lists in).
	/// </summary>
	public class GuildBadgeView : MonoBehaviour
	{
		[SerializeField]
		private Image background;
		[SerializeField]
		private Image backgroundSecondary;
		[SerializeField]
		private Image foreground;

		private bool drawn;
		private int badgeBackground;
		private int badgeForeground;
		private int badgeBackgroundDye0;
		private int badgeBackgroundDye1;
		private int badgeForegroundDye;

		/// <summary>
		/// Redraws only when a value changed since the last draw, unless forceUpdate is set.
		/// </summary>
		public void Init(int badgeBackground, int badgeForeground, int badgeBackgroundDye0, int badgeBackgroundDye1, int badgeForegroundDye, bool forceUpdate = false)
		{
			if (drawn && !forceUpdate && this.badgeBackground == badgeBackground && this.badgeForeground == badgeForeground &&
				this.badgeBackgroundDye0 == badgeBackgroundDye0 && this.badgeBackgroundDye1 == badgeBackgroundDye1 && this.badgeForegroundDye == badgeForegroundDye)
			{
				return;
			}

			this.badgeBackground = badgeBackground;
			this.badgeForeground = badgeForeground;
			this.badgeBackgroundDye0 = badgeBackgroundDye0;
			this.badgeBackgroundDye1 = badgeBackgroundDye1;
			this.badgeForegroundDye = badgeForegroundDye;
			drawn = true;

			background.sprite = AssetManager.GetUnityAsset<Sprite>(GetBadge("background", badgeBackground).Asset.Id);
			background.color = ColorUtils.FromArray(GetBadge("backgroundPrimaryColor", badgeBackgroundDye0).Color);
			backgroundSecondary.color = ColorUtils.FromArray(GetBadge("backgroundSecondaryColor", badgeBackgroundDye1).Color);
			foreground.sprite = AssetManager.GetUnityAsset<Sprite>(GetBadge("foreground", badgeForeground).Asset.Id);
			foreground.color = ColorUtils.FromArray(GetBadge("foregroundColor", badgeForegroundDye).Color);
		}

		private static SMGuildBadge GetBadge(string type, int index)
		{
			var models = new List<SMGuildBadge>();
			foreach (var staticModel in StaticModelManager.GetStaticModel<SMGuildBadge>().Values)
			{
				if (staticModel.Type == type)
				{
					models.Add(staticModel);
				}
			}
			return models[index];
		}
	}
}
