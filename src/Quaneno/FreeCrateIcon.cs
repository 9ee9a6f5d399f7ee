using Pellabex.Assets;
using Pellabex.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Draws a free-crate icon tinted from a reward's colours, and switches between a cooldown
	/// overlay and a pulsing effect depending on whether the crate can be claimed.
	/// </summary>
	public class FreeCrateIcon : MonoBehaviour
	{
		[SerializeField] private Image cooldownOverlay;
		[SerializeField] private GumPulse pulse;
		[SerializeField] private ImageColoriser imageColoriser;

		public void SetColors(SMReward smReward)
		{
			// The same small colour map is passed as both maps, and the first primary colour fills
			// three of the four colour slots.
			var textureMap = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapSmall.Id);
			var color0 = new Color(smReward.ColorPrimary0[0], smReward.ColorPrimary0[1], smReward.ColorPrimary0[2]);
			var color1 = new Color(smReward.ColorPrimary1[0], smReward.ColorPrimary1[1], smReward.ColorPrimary1[2]);

			imageColoriser.SetMaps(textureMap, textureMap);
			imageColoriser.SetColors(color0, color1, color0, color0);
		}

		public void SetAvailable(bool isAvailable)
		{
			cooldownOverlay.enabled = !isAvailable;
			pulse.enabled = isAvailable;
		}
	}
}
