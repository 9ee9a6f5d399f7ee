/*
 * Training state shown while a capsule unlocks. After the base activation it styles the capsule
 * icon from the reward's small color map and two primary colors. It shows a localized title and
 * the full unlock duration, then subscribes to the one-second tick. On each tick, SetCooldownTime
 * replaces that text with the time remaining.
 */
using UnityEngine;
using Pellabex.Utils.Extensions;
using Pellabex.Assets;
using Pellabex.UI;
using TMPro;

namespace Pellabex.Quaneno
{	
	public class TrainingInProgressState : TrainingBaseState
	{
		[SerializeField]
		private TextMeshProUGUI trainingTitleText;

		[SerializeField]
		private TextMeshProUGUI trainingCompleteTimeText;

		[SerializeField]
		private ImageColoriser capsuleIcon;

		private string timeBaseSprite = "<sprite=2>";
		
		public override void Activate (CapsuleData capsuleData)
		{
			base.Activate(capsuleData);

			var smReward = capsuleData.SmReward;
			
			var texture = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapSmall.Id);
			capsuleIcon.SetMaps(texture, texture);

			var color0 = new Color(smReward.ColorPrimary0[0], smReward.ColorPrimary0[1], smReward.ColorPrimary0[2]);
			var color1 = new Color(smReward.ColorPrimary1[0], smReward.ColorPrimary1[1], smReward.ColorPrimary1[2]);
			
			capsuleIcon.SetColors(color0, color1, color0, color0);

			trainingTitleText.SetLocale("training_complete_in", false);

			trainingCompleteTimeText.text = capsuleData.UnlockingDuration.ToShortFormat(2, true).ToString();

			// Any earlier subscription is removed first, so repeated activations leave a single
			// handler running until OnDestroy removes it.
			TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
			TimeManager.Instance.OnOneSecondTick += SetCooldownTime;
		}
		
		private void SetCooldownTime()
		{
			if(capsuleData != null)
			{
				string text;
				// Above one hour the format argument is 2, otherwise 0; for example, 7200 seconds
				// left takes ToShortFormat(2, true), while exactly 3600 seconds takes
				// ToShortFormat(0, true).
				if (capsuleData.UnlockingTimeRemaining.TotalSeconds > 3600d)
				{
					text = capsuleData.UnlockingTimeRemaining.ToShortFormat(2, true);
				}

				else
				{
					text = capsuleData.UnlockingTimeRemaining.ToShortFormat(0, true);
				}
			
				trainingCompleteTimeText.text = string.Format(
							"{0}",
							text);
			}
		}
		
		private void OnDestroy()
		{
			// TimeManager.Instance is shared and outlives this component, so without this it would
			// keep calling SetCooldownTime on a destroyed state.
			TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
		}
	}
}
