/*
 * Shows the time left until the fighter's victory reward cooldown date, measured against the
 * server-adjusted UTC now and refreshed on a one-second tick that Activate subscribes and
 * OnDestroy removes. Activate moves the capsule image under this state as its first child so it
 * draws behind the state's other children.
 */
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class VictoryCapsuleCooldownState : VictoryCapsuleBaseState
    {
        [SerializeField] private TextMeshProUGUI cooldownTimeRemainingText;
        [SerializeField] private TextMeshProUGUI victoryCapsuleTitle;
        [SerializeField] private Image victoryCapsuleImage;
        [SerializeField] private TextMeshProUGUI cooldownTitleText;

        public override void Activate(User user)
		{
            base.Activate(user);
            victoryCapsuleImage.transform.SetParent(transform);
            victoryCapsuleImage.transform.SetAsFirstSibling();
            // Refreshes once per second; any earlier subscription is removed first, so each
            // Activate leaves exactly one subscription.
            TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
            TimeManager.Instance.OnOneSecondTick += SetCooldownTime;
        }

        /// <summary>
        /// Activate does not call this, so the text first updates on the next tick.
        /// </summary>
        private void SetCooldownTime()
        {
            var remainingTime = user.Fighter.VictoryRewardCooldownDate - DateUtils.GetUTCNowWithServerOffset();
            // Above 3600 seconds (for example 7500 s) the format uses ToShortFormat(2); an hour or
            // less uses the default ToShortFormat.
            cooldownTimeRemainingText.text = string.Format("{0}", remainingTime.TotalSeconds > 3600 ? remainingTime.ToShortFormat(2) : remainingTime.ToShortFormat());
        }

        private void OnDestroy()
        {
            TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
        }
    }
}
