using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// A crate not yet being unlocked: shows how long unlocking it would take.
	/// </summary>
	public class CapsuleLockedState : CapsuleStateBase
	{
		[SerializeField]
		private TextMeshProUGUI unlockDurationText;

		public override void Activate(CapsuleData capsuleData)
		{
			base.Activate(capsuleData);

			unlockDurationText.text = capsuleData.UnlockingDuration.ToShortFormat();
		}
	}
}
