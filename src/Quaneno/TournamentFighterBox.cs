/*
 * Fills in one fighter slot of a tournament view: name, rank badge, level and background variant.
 * The Show methods switch between a mystery box (question mark), a striped fighter box and a gold
 * winner box. The rank is looked up from static model data by number, and its small icon is loaded
 * as a sprite.
 */
using Pellabex.Assets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class TournamentFighterBox : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI fighterName;

		public GameObject background;
		public GameObject backgroundGold;
		public GameObject backgroundStripe;

		public GameObject rank;
		public Image rankIcon;
		public TMPro.TextMeshProUGUI rankNumber;
		public TMPro.TextMeshProUGUI levelText;
		public GameObject questionMark;
		public GameObject cross;
		
		public void SetName(string name)
		{
			fighterName.text = name;
		}

		public void HighlightName()
		{
			fighterName.color = Color.yellow;
		}
		
		public void SetCrossVisibility(bool visible)
		{
			cross.SetActive(visible);
		}

		/// <summary>
		/// Hides the rank badge and stripe and shows the plain background with a question mark.
		/// </summary>
		public void ShowMysteryBox()
		{
			backgroundStripe.SetActive(false);
			rank.SetActive(false);
			background.SetActive(true);
			questionMark.SetActive(true);
		}
		
		public void ShowFighterBox()
		{
			background.SetActive(false);
			questionMark.SetActive(false);
			backgroundStripe.SetActive(true);
		}
		
		/// <summary>
		/// Turns on the gold background but does not hide the rank badge.
		/// </summary>
		public void ShowWinnerBox()
		{
			background.SetActive(false);
			questionMark.SetActive(false);
			backgroundStripe.SetActive(false);
			backgroundGold.SetActive(true);
		}

		/// <summary>
		/// Fills in the rank data before showing the badge and the level text.
		/// </summary>
		public void ShowRank(int fighterRank, int fighterLevel)
		{
			SetRankInfo(fighterRank, fighterLevel);
			rank.SetActive(true);
			levelText.gameObject.SetActive(true);
		}

		public void SetRankInfo(int fighterRank, int fighterLevel)
		{
			// Finds the SMRank whose Rank property equals the number, then fetches it again by its
			// Id to get the typed object. The cast throws if the lookup returns another type.
			string rankId = ((SMRank) StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", fighterRank)).Id;

			var smRank = StaticModelManager.GetStaticModelObject<SMRank>(rankId);
			Sprite smRankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);
			
			rankIcon.sprite = smRankSprite;
			// Resizes the image to the sprite's own pixel size, because rank icons may differ in
			// size.
			rankIcon.SetNativeSize();

			rankNumber.text = smRank.Rank.ToString();
			// Fills the localized short level label with the level number.
			levelText.SetLocale("level_short_label", false, new TMPro.LocaleParam(fighterLevel.ToString()));
		}

		
		public void HideRank()
		{
			rank.SetActive(false);
		}

		void Start ()
		{
		
		}
	
		void Update ()
		{
		}	
	}
}
