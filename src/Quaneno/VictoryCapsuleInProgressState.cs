/*
 * Shows victory points as an "n/10" count and a row of markers with the first n enabled.
 * HideMarkersAfter holds back newly earned markers so RevealMarker can then turn them on one at a
 * time. If it runs before this state has a user, it sets a flag instead, and the next Activate
 * draws the previous point count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class VictoryCapsuleInProgressState : VictoryCapsuleBaseState
    {
        [SerializeField] private Image victoryCapsuleImage;
        [SerializeField] private VictoryCapsuleViewProgressMarker[] meterGroup;
        [SerializeField] private TextMeshProUGUI victoryPointCount;
        /// <summary>
        /// Set by HideMarkersAfter when no user is available, and consumed by the next Activate.
        /// </summary>
        private bool hideNewMarkers;

        public override void Activate(User user)
		{
            base.Activate(user);
            victoryCapsuleImage.transform.SetParent(transform);
            victoryCapsuleImage.transform.SetSiblingIndex(1);
            // Example: with the flag set, previous 3 and current 5, markers 0–2 are enabled and
            // the text reads "3/10". Clearing the flag makes later activations use the current
            // points.
            SetVictoryMeter(hideNewMarkers? user.Fighter.PreviousVictoryRewardPoints : user.Fighter.VictoryRewardPoints);
            hideNewMarkers = false;
        }

        public void SetVictoryMeter(int victoryPoints)
        {
            SetVictoryCountText(victoryPoints);
            for (int i = 0; i < meterGroup.Length; i++)
            {
                // Points at or above the marker count enable every marker.
                meterGroup[i].SetEnabled(i < victoryPoints);
            }
        }

        private void SetVictoryCountText(int victoryPoints)
        {
            victoryPointCount.text = string.Format("{0}/10", victoryPoints);
        }

        public void HideMarkersAfter()
        {
            if (user == null)
            {
                hideNewMarkers = true;
            }
            else
            {
                int start = user.Fighter.PreviousVictoryRewardPoints;
                // A current value of 0 counts as 10. With previous 8 and current 0, indices 8 and
                // 9 are disabled, so meterGroup needs at least stop entries.
                int stop = (user.Fighter.VictoryRewardPoints == 0) ? 10 : user.Fighter.VictoryRewardPoints;
                for (int i = start; i < stop; i++)
                {
                    meterGroup[i].SetEnabled(false);
                }
            }
        }

        public RectTransform GetMarkerTransformAt(int index)
        {
            return meterGroup[index].transform as RectTransform;
        }

        public void RevealMarker(int index)
        {
            // index is zero-based, so revealing index 2 shows "3/10".
            SetVictoryCountText(index + 1);
            meterGroup[index].Reveal();
        }
    }
}
