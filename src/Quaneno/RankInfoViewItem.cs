/*
 * Fills one rank entry of an information panel: the large rank icon, a localised "rank" label
 * followed by the rank number, and one tactic card view per supplied tactic, created under the
 * tactic container.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using TMPro;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class RankInfoViewItem : MonoBehaviour
    {
        [SerializeField] Image rankIconImage;
        [SerializeField] RectTransform rankTacticContainer;
        [SerializeField] TextMeshProUGUI rankName;
        [SerializeField] TacticCardView tacticCardViewPrefab;

        public void Populate(SMRank smRank, IEnumerable<TacticCard> rankTactics)
        {
            rankIconImage.sprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconLarge.Id);
            // Example: rank 7 shows the localised word for "rank", a space and "7".
            rankName.text = "rank".ToLocale() + " " + smRank.Rank;

            foreach (TacticCard tacticCard in rankTactics)
            {
                TacticCardView tacticCardView = InstantiateTacticCard(tacticCard, rankTacticContainer);
                tacticCardView.SetCard(tacticCard, true, true);
                tacticCardView.ShowDarkBackground();
                tacticCardView.Enable();
            }
        }

        TacticCardView InstantiateTacticCard(TacticCard tacticCard, Transform parent)
        {
            TacticCardView cardView = Instantiate(tacticCardViewPrefab);
            cardView.name = tacticCard.TacticNameKey;
            // Parenting with worldPositionStays false keeps the prefab's local layout values
            // inside the container.
            cardView.transform.SetParent(parent, false);
            return cardView;
        }
    }
}
