/*
 * Shows one opponent's portrait and an "x" count, left blank only for a sole opponent appearing
 * once: three appearances show x3, while a single opponent appearing once shows nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pellabex.Assets;

namespace Pellabex.Quaneno
{
	public class MapInfoOpponent : MonoBehaviour
	{
		public Image portrait;
		public TextMeshProUGUI countText;

		public void Initialize(string portraitAssetId, int count, bool isOnlyOpponent = false)
		{
			portrait.sprite = AssetManager.GetUnityAsset<Sprite>(portraitAssetId);
			countText.text = (!isOnlyOpponent || (isOnlyOpponent && count > 1)) ? "x" + count  : string.Empty;
		}
	}
}
