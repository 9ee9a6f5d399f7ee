/*
 * Fills one row of a pooled leaderboard list from an entry data object that holds a player, a
 * guild, or a rank with its tactics. Populate picks the matching Initialise overload and then
 * swaps between the normal and the highlighted background according to IsUserEntry. Player and
 * guild rows share the same position formula, rank icon lookup and position-box coloring. The rank
 * row only sets its icon, its number and a fixed height. Each branch sets the active state of the
 * optional widgets it uses.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class LeaderboardEntry : PooledLayoutEntry
	{
		#region WIDGETS
		[SerializeField] private TextMeshProUGUI positionText;
		[SerializeField] private TextMeshProUGUI primaryText;
		[SerializeField] private TextMeshProUGUI secondaryText;
		[SerializeField] private TextMeshProUGUI eloText;
		[SerializeField] private TextMeshProUGUI winPercentText;
		[SerializeField] private TextMeshProUGUI guildUserCountText;

		[SerializeField] private TextMeshProUGUI eloHeader;
		[SerializeField] private TextMeshProUGUI winPercentHeader;
		[SerializeField] private TextMeshProUGUI guildUserCountHeader;
		
		[SerializeField] private GameObject winPercentGO;
		[SerializeField] private GameObject guildUserCountGO;
		
		[SerializeField] private Image rankIcon;
		[SerializeField] private TextMeshProUGUI rankNumber;
		[SerializeField] private MenuRankStarsView rankStars;
		[SerializeField] private Image positionBox;
		[SerializeField] private Image entryBackground;
		[SerializeField] private Image userBackground;

		[SerializeField] private GuildBadgeView guildBadge; // Leaderboard card player's guild badge
		[SerializeField] private GameObject emptyBadge; // Placeholder when player isn't in a guild
		#endregion // WIDGETS
		
		/// <summary>
		/// Kept from the last Populate call; data must be a LeaderboardEntryData, since any other
		/// type leaves this null.
		/// </summary>
		private LeaderboardEntryData entryData;
		
		public override void Populate(object data)
		{
			entryData = data as LeaderboardEntryData;

			// UserData is checked before GuildData; when both are null the row is treated as a
			// rank card built from SmRank and UnlockedTactics.
			if (entryData.UserData != null)
			{
				Initialise(entryData.Index, entryData.Offset, entryData.UserData);
			}
			else if (entryData.GuildData != null)
			{
				Initialise(entryData.Index, entryData.Offset, entryData.GuildData, entryData.IsUserEntry);
			}
			else
			{
				Initialise(entryData.Index, entryData.Offset, entryData.SmRank, entryData.UnlockedTactics);
			}

			if (entryData.IsUserEntry)
			{
				HighlightEntry();
			}
			else
			{
				RemoveHighlight();
			}
		}
		
		public void Initialise(int index, int offset, LeaderboardUserData data)
		{
			// Counts every game played, so draws and losses lower the win share.
			int totalWins = data.victories + data.draws + data.loses;
			
			// Maps the win share onto 5..100, so any player with games gets at least 5; for 3
			// victories in 4 games, 5 + round(0.75 * 95) = 5 + 71 = 76.
			int winsPercent = (totalWins > 0)
				? 5 + Mathf.RoundToInt((float)data.victories / totalWins * 95)
				: 0;

			// One-based position across pages; offset 20 and index 0 give 21.
			int position = offset + index + 1;
			
			positionText.text = position.ToString();
			primaryText.text = data.name;
			secondaryText.text = data.guildName;
			eloHeader.SetLocale("elo_label");
			winPercentHeader.SetLocale("win_percentage");

			// The rank is found by its Rank property only to read its Id, which is then used to
			// fetch the typed model.
			string modelKey = ((SMRank)StaticModelManager.GetStaticModelObjectByProperty
				("Pellabex.Quaneno.SMRank", "Rank", data.rank)).Id;
			
			SMRank smRank = StaticModelManager.GetStaticModelObject<SMRank>(modelKey);
			
			Sprite rankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);

			rankIcon.sprite = rankSprite;
			rankNumber.text = smRank.Rank.ToString();

			// Rank 1 hides the stars; every other rank shows stars filled from rankPoints.
			if (data.rank != 1)
			{
				rankStars.gameObject.SetActive(true);
				rankStars.Initialize(smRank, data.rankPoints);
			}
			else
			{
				rankStars.gameObject.SetActive(false);
			}
			
			eloText.text = data.elo.ToString();

			winPercentGO.SetActive(true);
			// Shows "-" rather than a percentage when no games were played.
			winPercentText.text =
				totalWins > 0
				? $"{winsPercent}%"
				: "-";

			guildUserCountGO.SetActive(false);

			// A player without a guild gets the placeholder badge, and the localized label
			// replaces the guild name written above.
			if (string.IsNullOrEmpty(data.guildName))
			{
				guildBadge.gameObject.SetActive(false);
				
				emptyBadge.gameObject.SetActive(true);
				
				secondaryText.SetLocale("no_guild_label", false);
			}
			else
			{
				emptyBadge.gameObject.SetActive(false);
				
				guildBadge.gameObject.SetActive(true);
				guildBadge.Init(data.badgeBackground, data.badgeForeground, data.badgeBackgroundDye0,
					data.badgeBackgroundDye1, data.badgeForegroundDye, true);
			}

			SetPositionColors(position);
		}
		
		public void Initialise(int index, int offset, LeaderboardGuildData data, bool isUserGuild)
		{
			int position = offset + index + 1;
			
			positionText.text = position.ToString();
			primaryText.text = data.name;
			// Guild rows have no secondary text, win percentage or rank stars, but do show the
			// member count.
			secondaryText.text = string.Empty;
			eloHeader.SetLocale("elo_label");
			winPercentGO.SetActive(false);

			string modelKey = ((SMRank)StaticModelManager.GetStaticModelObjectByProperty
				("Pellabex.Quaneno.SMRank", "Rank", data.rank)).Id;
			
			SMRank smRank = StaticModelManager.GetStaticModelObject<SMRank>(modelKey);
			
			Sprite rankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);

			rankIcon.sprite = rankSprite;
			rankNumber.text = smRank.Rank.ToString();
			rankStars.gameObject.SetActive(false);

			eloText.text = data.elo.ToString();
			
			guildUserCountHeader.SetLocale("guild_info_user_count");
			guildUserCountGO.SetActive(true);
			
			// Shown as members over the configured maximum, for example 12/30.
			guildUserCountText.text = data.userCount + @"/" + ConfigManager.GetConfig<int>("guild_max_users");
			
			guildBadge.gameObject.SetActive(true);
			guildBadge.Init(data.badgeBackground, data.badgeForeground, data.badgeBackgroundDye0,
				data.badgeBackgroundDye1, data.badgeForegroundDye, true);
			
			emptyBadge.gameObject.SetActive(false);

			SetPositionColors(position);
		}

		/// <summary>
		/// Rank cards reuse the row only for the rank icon and number, then set a taller fixed
		/// minimum height.
		/// </summary>
		public void Initialise(int index, int offset, SMRank smRank, List<SMTactic> unlockedTactics)
		{
			int position = offset + index + 1;

			Sprite rankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);
			rankIcon.sprite = rankSprite;
			rankNumber.text = smRank.Rank.ToString();
			guildBadge.gameObject.SetActive(false);
			GetComponent<LayoutElement>().minHeight = 250; // Height of the rank card
		}

		/// <summary>
		/// Positions 1, 2 and 3 each get their own box color; every other position shares one
		/// default color.
		/// </summary>
		private void SetPositionColors(int position)
		{
			switch (position)
			{
				case 1:
					positionBox.color = Color.HSVToRGB(0.140f, 1f, 1);
					break;
				case 2:
					positionBox.color = Color.HSVToRGB(0.140f, 0, 0.770f);
					break;
				case 3:
					positionBox.color = Color.HSVToRGB(0.117f, 1f, 0.447f);
					break;
				default:
					positionBox.color = new Color(0.42f, 0.38f, 0.43f);
					break;
			}
		}
		
		/// <summary>
		/// Public, so callers can highlight a row directly; Populate also calls it for the user's
		/// own entry.
		/// </summary>
		public void HighlightEntry()
		{
			entryBackground.gameObject.SetActive(false);
			userBackground.gameObject.SetActive(true);
		}

		private void RemoveHighlight()
		{
			entryBackground.gameObject.SetActive(true);
			userBackground.gameObject.SetActive(false);
		}
	}
}
