/*
 * Crate state for an unlocked capsule; after base activation, it sets the open prompt from its
 * locale key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class CapsuleUnlockedState : CapsuleStateBase
	{
		[SerializeField]
		private TextMeshProUGUI openText;

		private GoTween scaleTween;

		float targetScale = 1.05f;
		int pulseBeats = 2;
		float scaleDuration = 0.5f;
		public override void Activate(CapsuleData capsuleData)
		{
			base.Activate(capsuleData);

			openText.SetLocale("capsule_open_me");
		}
	}
}
