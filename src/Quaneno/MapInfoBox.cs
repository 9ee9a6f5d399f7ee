/*
 * Builds and places the floating info panel for one map node. Initialize fills in the title and
 * description, the mode icon, the play or locked button, the opponent portraits and the loot or
 * reward rows from an SMMapNode, then scales the panel. From then on UpdatePosition runs every
 * frame. It keeps the panel beside a world-space target, projected through the given camera into a
 * reference layout and clamped vertically. Opponent and loot rows are prefabs instantiated under
 * their containers and tracked in two lists, which are destroyed on each rebuild and when the
 * panel is destroyed. A click dispatches a DLS event and reports the node index to OnClick
 * subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.DLS;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class MapInfoBox : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI nodeTitle;
		[SerializeField] private GameObject descriptionHolder;
		[SerializeField] private TextMeshProUGUI nodeDescription;
		[SerializeField] private TextMeshProUGUI opponentsTitle;
		[SerializeField] private GameObject opponentContainer;
		[SerializeField] private GameObject vsContainer;
		[SerializeField] private Image userVSPortrait;
		[SerializeField] private Image opponentVSPortrait;
		[SerializeField] private TextMeshProUGUI lootTitle;
		[SerializeField] private GameObject prizeListGO;
		[SerializeField] private GameObject lootContainer;
		[SerializeField] private GameObject disabledButton;
		[SerializeField] private TextMeshProUGUI disabledButtonText;
		[SerializeField] private GameObject playButton;
		[SerializeField] private TextMeshProUGUI playButtonText;
		[SerializeField] private Image nodeTypeImage;
		[SerializeField] private Sprite rankModeSprite;
		[SerializeField] private Sprite oneVsOneModeSprite;
		[SerializeField] private Sprite scrollerModeSprite;
		[SerializeField] private RectTransform caratLeftRt;
		[SerializeField] private RectTransform caratRightRt;
		[SerializeField] private Image rewardImage;
		[SerializeField] private GameObject fighterUnlockGO;
		[SerializeField] private Image fighterUnlockPortrait;

		public delegate void ClickHandler(int index);
		/// <summary>
		/// Raised by Click with the index given to Initialize, after the DLS event has been
		/// dispatched.
		/// </summary>
		public event ClickHandler OnClick;

		/// <summary>
		/// World object the panel follows; while it is null, UpdatePosition does nothing.
		/// </summary>
		private GameObject target;
		private Camera cam;

		private RectTransform rt;
		/// <summary>
		/// Rows instantiated by CreateOpponents, CreateLoot and ShowRewardContents are owned here,
		/// and the Clear methods destroy them.
		/// </summary>
		private List<MapInfoOpponent> opponentList = new List<MapInfoOpponent>();
		private List<MapInfoLoot> lootList = new List<MapInfoLoot>();

		private int index;
		public int NodeIndex
		{
			get
			{
				return index;
			}
		}

		/// <summary>
		/// Uniform scale from Initialize. UpdatePosition multiplies the panel height and top margin
		/// by it and divides the carat offsets by it.
		/// </summary>
		private float scale;

		/// <summary>
		/// Compared against SMMapNode.Type. Any other value gets the rank icon and falls into the
		/// cost branch of SetButton, as currency does.
		/// </summary>
		private const string NODE_TYPE_SCROLL = "scroll";
		private const string NODE_TYPE_VS = "1vs1";
		private const string NODE_TYPE_TUTORIAL = "tutorial";
		private const string NODE_TYPE_RANK = "rank";
		private const string NODE_TYPE_LEVEL = "level";
		private const string NODE_TYPE_CURRENCY = "currency";

		public void Initialize(SMMapNode node, GameObject target, Camera cam, int index, float scale)
		{
			this.target = target;
			this.cam = cam;
			this.index = index;
			this.scale = scale;

			// Fetched before the setup calls because SetScale and UpdatePosition both read it.
			rt = GetComponent<RectTransform>();
			
			SetNodeText(node);
			SetNodeCornerImage(node);
			SetButton(node);
			CreateOpponents(node);
			CreateLoot(node);
			SetScale(scale);

			// Positions the panel at once, and the coroutine repeats this at the end of the frame,
			// so the height clamp also uses rt.sizeDelta as it stands once the new rows are
			// parented.
			UpdatePosition();

			CoroutineManager.Instance.ExternalStartCoroutine(DelayedUpdatePosition());
		}

		private IEnumerator DelayedUpdatePosition()
		{
			yield return new WaitForEndOfFrame();
			UpdatePosition();
		}

		private void SetNodeText(SMMapNode node)
		{
			nodeTitle.SetLocale(node.Name.Id);

			// The holder is shown only when a Description exists with a non-empty id; otherwise
			// the whole block is hidden, not just emptied.
			if(node.Description != null && node.Description.Id != string.Empty)
			{
				descriptionHolder.SetActive(true);
				nodeDescription.text = LocalisationManager.GetLocale(node.Description.Id);
			}
			else
			{
				descriptionHolder.SetActive(false);
			}
		}

		private void SetNodeCornerImage(SMMapNode node)
		{
			// Versus and tutorial share the one-vs-one sprite; rank, level, currency and any
			// unknown type use the rank sprite.
			switch (node.Type)
			{
				case NODE_TYPE_VS:
					nodeTypeImage.sprite = oneVsOneModeSprite;
					break;
				case NODE_TYPE_RANK:
				case NODE_TYPE_LEVEL:
				case NODE_TYPE_CURRENCY:
					nodeTypeImage.sprite = rankModeSprite;
					break;
				case NODE_TYPE_SCROLL:
					nodeTypeImage.sprite = scrollerModeSprite;
					break;
				case NODE_TYPE_TUTORIAL:
					nodeTypeImage.sprite = oneVsOneModeSprite;
					break;
				default:
					nodeTypeImage.sprite = rankModeSprite;
					break;
			}
		}

		/// <summary>
		/// Shows either the play button or the locked button and sets the text of whichever is
		/// shown. An active cooldown wins over every other rule; after it, level and rank nodes
		/// check requirements and all other types check soft-currency cost.
		/// </summary>
		private void SetButton(SMMapNode node)
		{
			string type = node.Type;
			User user = Global.User;
			UserFighter fighter = user.Fighter;

			// Applies only with a positive CoolDownTime and a stored MapNodeDate. Example:
			// CoolDownTime 30 and a date 12 minutes ago put the unlock 18 minutes ahead, so the
			// node locks and 18.0 is passed to the label.
			if(node.CoolDownTime > 0 && Global.HasMapNodeDate)
			{
				DateTime coolDownDate = Global.MapNodeDate + TimeSpan.FromMinutes(node.CoolDownTime);
				if(DateUtils.GetUTCNowWithServerOffset() < coolDownDate)
				{
					double timeRemaining = (coolDownDate - DateUtils.GetUTCNowWithServerOffset()).TotalMinutes;

					SetPlayEnabled(false);
					disabledButtonText.text = LocalisationManager.GetFormattedLocale("timed_node_label_locked", timeRemaining);
					// Returning here skips the level, rank and cost checks.
					return;
				}
			}
			
			if(type == NODE_TYPE_LEVEL)
			{	
				// Playable when the fighter's Level is at least RequiredLevel: RequiredLevel 10
				// locks a level 9 fighter and opens for level 10.
				if(node.RequiredLevel > fighter.Level)
				{
					SetPlayEnabled(false);

					disabledButtonText.text = LocalisationManager.GetFormattedLocale("level_node_label_under", node.RequiredLevel);
				}
				else
				{
					SetPlayEnabled(true);

					playButtonText.text = LocalisationManager.GetLocale("level_rank_node_label_over");
				}
			}
			else if(type == NODE_TYPE_RANK)
			{	
				// The node locks when the fighter's Rank number exceeds RequiredRank: RequiredRank
				// 5 locks rank 7 and opens for rank 5 or lower.
				if(node.RequiredRank < fighter.Rank)
				{
					SetPlayEnabled(false);

					disabledButtonText.text = LocalisationManager.GetFormattedLocale("rank_node_label_under", node.RequiredRank);
				}
				else
				{
					SetPlayEnabled(true);

					playButtonText.text = LocalisationManager.GetLocale("level_rank_node_label_over");
				}
			}
			else
			{
				if(node.SoftCurrencyCost > 0)
				{
					// A cost equal to the balance is still affordable; the locked label shows the
					// cost after an inline sprite tag.
					if(node.SoftCurrencyCost > user.SoftCurrency)
					{
						SetPlayEnabled(false);

						disabledButtonText.text = "<sprite=1> " + node.SoftCurrencyCost;
					}
					else
					{
						string label = "";
						if(type == NODE_TYPE_SCROLL || type == NODE_TYPE_TUTORIAL || type == NODE_TYPE_VS)
						{
							label = LocalisationManager.GetLocale("fight").ToUpper();
						}
						else
						{
							label = LocalisationManager.GetLocale("enter_node_label").ToUpper();
						}

						// For a tutorial node already passed, this switches to the locked button,
						// so the play text set below stays hidden.
						CheckForTutorialNodeEnabled(node);

						playButtonText.text = label + " <sprite=1> " + node.SoftCurrencyCost;
					}
				}
				else
				{
					CheckForTutorialNodeEnabled(node);

					playButtonText.SetLocale("fight", true);
				}
			}
		}

		private void CheckForTutorialNodeEnabled(SMMapNode node)
		{
			// A tutorial node with an Index below Global.mapNodeIndex is locked with the completed
			// label. The same index test picks the rewarded title, the dimmed crate and the
			// inactive unlock portrait elsewhere in this class.
			if(node.Type == NODE_TYPE_TUTORIAL && node.Index < Global.mapNodeIndex)
			{
				SetPlayEnabled(false);
				disabledButtonText.SetLocale("training_node_complete");
			}
			else
			{
				SetPlayEnabled(true);
			}
		}

		/// <summary>
		/// Exactly one of the two buttons is active after each call.
		/// </summary>
		private void SetPlayEnabled(bool enabled)
		{
			disabledButton.SetActive(!enabled);
			playButton.SetActive(enabled);
		}

		private void CreateOpponents(SMMapNode node)
		{
			ClearOpponents();

			// Counts opponents by portrait asset id across every stage, so one portrait in three
			// stages becomes a single entry with count 3. Stages with null Opponents are skipped.
			SMMapNodeStage[] stages = StaticModelManager.GetStaticModelObjectsByProperty<SMMapNodeStage>("Pellabex.Quaneno.SMMapNodeStage", "MapNode", node);
			Dictionary<string, int> opponents = new Dictionary<string, int>();
			for(int i = 0; i < stages.Length; i++)
			{
				if(stages[i].Opponents != null)
				{
					for(int j = 0; j < stages[i].Opponents.Length; j++)
					{
						string assetId = stages[i].Opponents[j].PortraitAsset.Id;
						if(opponents.ContainsKey(assetId))
						{
							opponents[assetId]++;
						}
						else
						{
							opponents.Add(assetId,1);
						}
					}
				}
			}

			// Only scroll nodes list opponent rows, one per distinct portrait. The last argument
			// is true when there is a single distinct portrait, which lets the row hide a count of
			// 1.
			if(node.Type == NODE_TYPE_SCROLL)
			{
				if(opponents.Count > 0)
				{
					opponentContainer.SetActive(true);
					opponentsTitle.SetLocale("opponents_label");

					int oppononentCount = 0;
					foreach(string key in opponents.Keys)
					{
						MapInfoOpponent opponent = Instantiate(Resources.Load<MapInfoOpponent>("Prefabs/Map/NodeInfoOpponent"));
						opponent.transform.SetParent(opponentContainer.transform,false);

						opponent.Initialize(key,opponents[key], opponents.Keys.Count == 1);

						opponentList.Add(opponent);
						oppononentCount++;
					}
				}
			} else {
				opponentContainer.SetActive(false);
			}

			if(node.Type == NODE_TYPE_VS || node.Type == NODE_TYPE_TUTORIAL)
			{
				// The player's side uses the node's FighterClass when set, else the user's own
				// class.
				string classId = node.FighterClass != null ? node.FighterClass.Id : Global.User.Fighter.ClassId;
				SMFighterClass userClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(classId);
				userVSPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(userClass.PortraitAsset.Id);

				// Each key overwrites the opponent portrait, so with several distinct portraits
				// the last one enumerated stays; with none, the previous sprite remains.
				foreach(string key in opponents.Keys)
				{
					opponentVSPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(key);
				}

				vsContainer.SetActive(true);
			}
			else
			{
				vsContainer.SetActive(false);
			}
		}

		/// <summary>
		/// Rebuilds the prize area in three independent sections: loot rows, special reward and
		/// fighter unlock. The prize list is hidden first and shown by whichever section applies,
		/// and later sections overwrite the lootTitle set by earlier ones.
		/// </summary>
		private void CreateLoot(SMMapNode node)
		{
			ClearLoot();

			rewardImage.gameObject.SetActive(false);
			fighterUnlockGO.SetActive(false);
			prizeListGO.SetActive(false);

			// If tactics loot
			if(node.Loots != null && node.Loots.Length > 0)
			{
				prizeListGO.SetActive(true);
				lootTitle.SetLocale("loot_label");

				for(int i = 0; i < node.Loots.Length; i++)
				{
					MapInfoLoot l = Instantiate(Resources.Load<MapInfoLoot>("Prefabs/Map/NodeInfoLoot"));
					l.transform.SetParent(lootContainer.transform,false);

					l.Initialize(node.Loots[i]);

					lootList.Add(l);
				}
			}

			// If special reward
			if(node.Reward != null)
			{
				if(node.Index < Global.mapNodeIndex)
				{
					lootTitle.SetLocale("map_rewarded_label");
				}
				else
				{
					lootTitle.SetLocale("map_reward_label");
				}

				// ShowCrate chooses between a single crate image and one row per override tactic.
				if(node.Reward.ShowCrate)
				{
					SetReward(node);
				}
				else
				{
					ShowRewardContents(node);
				}

				prizeListGO.SetActive(true);
			}

			// if fighter unlock
			if(node.FighterClassUnlock != null)
			{
				SetFighterUnlock(node);
				prizeListGO.SetActive(true);
			}
		}

		private void SetScale(float scale)
		{
			rt.localScale = new Vector3(scale, scale, 1f);
		}

		private void SetReward(SMMapNode node)
		{
			// The crate sprite depends on the user's fighter rank, and the same small color map is
			// passed as both coloriser maps.
			rewardImage.sprite = CrateAssetBuilder.GetSmallSprite(node.Reward,Global.User.Fighter.Rank);
			Texture tex = AssetManager.GetUnityAsset<Texture>(node.Reward.ColorMapSmall.Id);
			rewardImage.GetComponent<ImageColoriser>().SetMaps(tex,tex);

			// Only the first three entries of each array are read, as RGB with alpha 1, so each
			// array needs at least three values.
			Color col0 = new Color(node.Reward.ColorPrimary0[0],node.Reward.ColorPrimary0[1],node.Reward.ColorPrimary0[2]);
			Color col1 = new Color(node.Reward.ColorPrimary1[0],node.Reward.ColorPrimary1[1],node.Reward.ColorPrimary1[2]);

			rewardImage.GetComponent<ImageColoriser>().SetColors(col0,col1,col0,col0);

			Color rewardColor = Color.white;

			if(node.Index < Global.mapNodeIndex)
			{
				rewardColor.a = 0.7f;
			}

			rewardImage.color = rewardColor;

			rewardImage.gameObject.SetActive(true);
		}

		private void ShowRewardContents(SMMapNode node)
		{
			if(node.Reward.OverrideTactics != null)
			{
				for(int i=0; i < node.Reward.OverrideTactics.Length; i++)
				{
					MapInfoLoot l = Instantiate(Resources.Load<MapInfoLoot>("Prefabs/Map/NodeInfoLoot"));
					l.transform.SetParent(lootContainer.transform,false);

					// OverrideTacticXp is read at the same index, so it must be at least as long
					// as OverrideTactics. The last flag marks the row as already earned.
					l.Initialize(node.Reward.OverrideTactics[i], node.Reward.OverrideTacticXp[i],node.Index < Global.mapNodeIndex);

					lootList.Add(l);
				}
			}
			else
			{
				// With no override tactics there are no rows, so the title is blanked.
				lootTitle.text = string.Empty;
			}
		}

		private void SetFighterUnlock(SMMapNode node)
		{
			fighterUnlockGO.SetActive(true);

			if(node.Index < Global.mapNodeIndex)
			{
				lootTitle.SetLocale("map_rewarded_label");

				fighterUnlockPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(node.FighterClassUnlock.PortraitInactiveAsset.Id);
			}
			else
			{
				lootTitle.SetLocale("map_reward_label");

				fighterUnlockPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(node.FighterClassUnlock.PortraitAsset.Id);
			}
		}

		private void Update()
		{
			UpdatePosition();
		}

		public void UpdatePosition()
		{
			if(target != null)
			{
				Vector3 camPos = cam.WorldToScreenPoint(target.transform.position);
				Vector3 camVpPos = cam.WorldToViewportPoint(target.transform.position);

				// Reference aspect divided by screen aspect. It is 1 when the screen has the
				// reference shape; otherwise it stretches the y coordinate.
				float aspectOffset = (ViewUtils.REF_WIDTH/ViewUtils.REF_HEIGHT)/((float)Screen.width/(float)Screen.height);

				camPos = new Vector3(camVpPos.x*ViewUtils.REF_WIDTH, camVpPos.y*ViewUtils.REF_HEIGHT*aspectOffset);
				
				// A target in the left half gives a bottom-left pivot, a 60-unit shift right and
				// the left carat, so the panel opens toward the centre; the right half mirrors
				// this.
				if(camPos.x < ViewUtils.REF_WIDTH/2f)
				{
					rt.pivot = new Vector2(0f,0f);
					camPos.x += 60f;
					caratLeftRt.gameObject.SetActive(true);
					caratRightRt.gameObject.SetActive(false);
				}
				else
				{
					rt.pivot = new Vector2(1f,0f);
					camPos.x -= 60f;
					caratLeftRt.gameObject.SetActive(false);
					caratRightRt.gameObject.SetActive(true);
				}

				camPos.y -= 55f;

				float yOverflow = 0f;

				// Bottom clamp: a y of -40 becomes 0 and records -40 as the overflow.
				if(camPos.y < 0f)
				{
					yOverflow = camPos.y;
					camPos.y = 0f;
				}

				float boxHeight = rt.sizeDelta.y * scale;
				float boundsYOffset = 100f * scale;
				// Keeps the scaled box under 750 minus 100*scale. Example: scale 1, height 300 and
				// y 500 give 800 > 650, so y becomes 350 and the overflow is 150.
				if(camPos.y + boxHeight > 750f - boundsYOffset)
				{
					yOverflow = camPos.y - ((750f - boundsYOffset) - boxHeight);
					camPos.y = 750f - boundsYOffset - boxHeight;
				}

				// The overflow, divided by scale, is added to the carat base heights of 108 and
				// 78. In the example above the left carat goes to 258, offsetting the panel's
				// shift.
				caratLeftRt.anchoredPosition = new Vector2(caratLeftRt.anchoredPosition.x, 108f + yOverflow/scale);
				caratRightRt.anchoredPosition = new Vector2(caratRightRt.anchoredPosition.x, 78f + yOverflow/scale);

				rt.anchoredPosition = camPos;
			}
		}

		public void Click()
		{
			DLSManager.DispatchEvent("ON_MAP_PLAY_CLICK", null);

			if(OnClick != null)
			{
				OnClick(index);
			}
		}

		/// <summary>
		/// Unity defers Destroy to the end of the frame, but the list is emptied now so a rebuild
		/// starts with no tracked rows.
		/// </summary>
		private void ClearOpponents()
		{
			for(int i = 0; i < opponentList.Count; i++)
			{
				Destroy(opponentList[i].gameObject);
			}
			opponentList.RemoveRange(0, opponentList.Count);
		}

		private void ClearLoot()
		{
			for(int i = 0; i < lootList.Count; i++)
			{
				Destroy(lootList[i].gameObject);
			}
			lootList.RemoveRange(0, lootList.Count);
		}

		private void OnDestroy()
		{
			ClearOpponents();
			ClearLoot();
		}
	}
}
