/*
 * Training state shown once a capsule is unlocked. After the base activation, it loads the
 * reward's small color map as both icon maps. It then tints the icon from two primary colors and
 * sets the localized open prompt.
 */
using UnityEngine;
using Pellabex.Utils.Extensions;
using Pellabex.Assets;
using Pellabex.UI;
using TMPro;

namespace Pellabex.Quaneno
{	
	public class TrainingCompleteState : TrainingBaseState
	{
		[SerializeField]
		private TextMeshProUGUI openText;
		[SerializeField]
		private ImageColoriser capsuleIcon;
		
		public override void Activate (CapsuleData capsuleData)
		{
			base.Activate(capsuleData);

			var smReward = capsuleData.SmReward;

			var texture = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapSmall.Id);

			capsuleIcon.SetMaps(texture, texture);

			// Only the first three entries of each array are read, and the three-argument Color
			// constructor sets alpha to 1.
			var color0 = new Color(smReward.ColorPrimary0[0],smReward.ColorPrimary0[1],smReward.ColorPrimary0[2]);
			var color1 = new Color(smReward.ColorPrimary1[0],smReward.ColorPrimary1[1],smReward.ColorPrimary1[2]);

			capsuleIcon.SetColors(color0,color1,color0,color0);

			openText.SetLocale("capsule_open_me", true);
		}

		private void Update()
		{
		}
	}
}
