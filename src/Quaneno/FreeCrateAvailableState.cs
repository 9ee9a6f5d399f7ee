/*
 * Sets up the "ready to open" panel for a pair of free crates. Both icons take their colours from
 * the first crate's reward. Each icon shows as available or not from its own crate's unlock flag,
 * and the label is set to the open prompt.
 */
using Pellabex.Utils;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class FreeCrateAvailableState : FreeCrateBaseState {

        [SerializeField] private TextMeshProUGUI openText;
        [SerializeField] private FreeCrateIcon crateIcon0;
        [SerializeField] private FreeCrateIcon crateIcon1;

        public override void Activate(CapsuleData crate0Data, CapsuleData crate1Data)
        {
            base.Activate(crate0Data, crate1Data);

            SMReward rewardSM = crate0Data.SmReward;

            crateIcon0.SetColors(rewardSM);
            crateIcon1.SetColors(rewardSM);

            // Availability is per crate, while the colours always come from crate0Data, so the two
            // icons can differ only in availability.
            crateIcon0.SetAvailable(crate0Data.IsUnlocked);
            crateIcon1.SetAvailable(crate1Data.IsUnlocked);

            openText.SetLocale("capsule_open_me", true);
        }

        private void Update()
        {
           
        }
        
    }
}
