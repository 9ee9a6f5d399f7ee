/*
 * Shows one reward as either two dye colour swatches or a sprite icon with an optional count
 * label, and can play a shrinking bounce before hiding itself. Initialize resets and fills the
 * visuals; Animate starts a frame counter that Update consumes.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Assets;
using Pellabex.Utils;
using TMPro;

namespace Pellabex.Quaneno
{
	public class MapInfoLoot : MonoBehaviour
	{
		public GameObject dyeContainer;
		
		public Image dyeA;
		
		public Image dyeB;
		
		public Image picture;

		public TextMeshProUGUI countText;

		/// <summary>
		/// Frames left in the bounce; zero means idle.
		/// </summary>
		private int animation;

		public void Initialize(SMMapNodeLoot loot)
		{
			animation = 0;
			dyeContainer.SetActive(false);
			picture.gameObject.SetActive(false);
			countText.text = string.Empty;

			// Dye wins over Equipment, then Tactic; with none set, every visual stays hidden.
			if (loot.Dye != null)
			{
				dyeContainer.SetActive(true);
				dyeA.color = ColorUtils.FromArray(loot.Dye.Color0);
				dyeB.color = ColorUtils.FromArray(loot.Dye.Color1);
			}
			else if (loot.Equipment != null)
			{
				picture.gameObject.SetActive(true);
				SetPicture(loot.Equipment.Levels[0].Image.Id);
			}
			else if (loot.Tactic != null)
			{
				picture.gameObject.SetActive(true);
				SetPicture(loot.Tactic.Icon.Id);
				countText.text = "x" + loot.TacticXp;
			}
		}

		public void Initialize(SMTactic loot, int xp, bool isRewarded)
		{
			animation = 0;
			dyeContainer.SetActive(false);

			picture.gameObject.SetActive(true);
			SetPicture(loot.Icon.Id, isRewarded);

			countText.text = "x" + xp;
		}

		private void SetPicture(string iconAssetId, bool isRewarded = false)
		{
			picture.sprite = AssetManager.GetUnityAsset<Sprite>(iconAssetId);
			var col = Color.white;
			if (isRewarded)
			{
				// Rewarded icons are drawn at 70% opacity.
				col.a = 0.7f;
			}
			picture.color = col;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Animate()
		{
			GetComponent<RectTransform>().anchoredPosition = new Vector2(625, 475);
			gameObject.SetActive(true);
			// Counts 180 frames, so the duration depends on frame rate.
			animation = 180;
		}

		private void Update()
		{
			if (animation > 0)
			{
				animation--;
				// Height is |n·sin(n/8)| and shrinks as n counts down; for example, n=12 gives
				// about 12.
				var y = Mathf.Abs(animation * Mathf.Sin(animation / 8f));
				GetComponent<RectTransform>().anchoredPosition = new Vector3(625, y, 0);
				if (animation == 0)
				{
					Hide();
				}
			}
		}
	}
}
