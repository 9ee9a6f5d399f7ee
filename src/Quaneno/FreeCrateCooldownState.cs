/*
 * Shows the countdown panel while the free crates are still unlocking. Activate colours both icons
 * from the first crate's reward, marks both unavailable and writes the remaining time once. It
 * then hooks SetCooldownTime to the shared one-second tick so the text keeps counting down. The
 * subscription is dropped only in OnDestroy.
 */
using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class FreeCrateCooldownState : FreeCrateBaseState {

        [SerializeField] private TextMeshProUGUI freeCrateTitleText;

        // Countdown timer text
        [SerializeField] private TextMeshProUGUI timeUntilAvailableText;

        // Icons on either side of timer
        [SerializeField] private FreeCrateIcon crateIcon0;
        [SerializeField] private FreeCrateIcon crateIcon1;

        /// <summary>
        /// Appears to be unused by the shown code.
        /// </summary>
        private string timeBaseSprite = "<sprite=2>"; // Clock icon
        
        public override void Activate(CapsuleData crate0Data, CapsuleData crate1Data)
        {
            base.Activate(crate0Data, crate1Data);

            SMReward rewardSM = crate0Data.SmReward;

            crateIcon0.SetColors(rewardSM);
            crateIcon1.SetColors(rewardSM);

            crateIcon0.SetAvailable(false);
            crateIcon1.SetAvailable(false);
            
            freeCrateTitleText.SetLocale("training_complete_in", false);
            // The first text always uses ToShortFormat(2). The next tick switches to
            // ToShortFormat(0) if 3600 seconds or less remain.
            timeUntilAvailableText.text = crate0Data.UnlockingTimeRemaining.ToShortFormat(2).ToString();

            // Subscribed on every activation after removing any earlier subscription, so only
            // one per-second handler is active.
            TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
            TimeManager.Instance.OnOneSecondTick += SetCooldownTime;
        }

        /// <summary>
        /// Runs once per second from TimeManager and reads the base state's crate0Data. If that is
        /// null, for example before any activation, the text is left as it is.
        /// </summary>
        private void SetCooldownTime()
        {
            if (crate0Data != null)
            {
                // Use a longer format when more than an hour remains
                timeUntilAvailableText.text = string.Format("{0}", crate0Data.UnlockingTimeRemaining.TotalSeconds > 3600
                                                    ? crate0Data.UnlockingTimeRemaining.ToShortFormat(2)
                                                    : crate0Data.UnlockingTimeRemaining.ToShortFormat(0));
            }
        }

        /// <summary>
        /// Without this removal the TimeManager event would keep a handler pointing at a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
             TimeManager.Instance.OnOneSecondTick -= SetCooldownTime;
        }
    }
}
