/*
 * Crate state for a capsule that is still unlocking. Every second-tick it rewrites the remaining
 * time, the open-now prompt and the open-now cost, and it unsubscribes from the tick on destroy.
 */
using System;

using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class CapsuleUnlockingState : CapsuleStateBase
	{
		[SerializeField]
		private TextMeshProUGUI openText;
		[SerializeField]
		private TextMeshProUGUI openAmount;
		[SerializeField]
		private TextMeshProUGUI unlockTimeRemainingText;
		private void Awake()
		{
			TimeManager.Instance.OnOneSecondTick += SetCoolDownTime;
			openAmount.text = "<sprite=3>" + capsuleData.OpenNowCost;
		}
		
		public void SetCoolDownTime()
		{
			TimeSpan hourTimeSpan = capsuleData.UnlockingTimeRemaining;
			// Times above 3600 seconds use ToShortFormat(2); anything shorter uses the default
			// ToShortFormat.
			unlockTimeRemainingText.text = string.Format("{0}", hourTimeSpan.TotalSeconds > 3600 ? hourTimeSpan.ToShortFormat(2) : hourTimeSpan.ToShortFormat());

			openText.SetLocale("capsule_open_now");
			openAmount.text = "<sprite=3>" + capsuleData.OpenNowCost;
		}

		private void OnDestroy()
		{
			TimeManager.Instance.OnOneSecondTick -= SetCoolDownTime;
		}
	}
}
