/*
 * Builds a row of scenery segments long enough for the fight's stage count. On each UpdateAll call
 * it slides the whole row by scrollSpeed along local x, an amount per call that is not scaled by
 * frame time.
 */
using UnityEngine;

namespace Pellabex.Quaneno {
    /// <summary>
    /// Side scroller must be simple and depend only one one incoming config parameter
    /// </summary>
    public class SideScrollerArenaView : MonoBehaviour {

        [SerializeField] SideScrollerSegmentView segmentPrefab;
        [SerializeField] public float scrollSpeed;

        public void Initialise(FightControllerConfig config)
        {
            ScrollerNodeStage[] stages = config.scrollerNode.stages;
            int stageCount = stages.Length;

            // Example: 3 stages and a segment size of 10 give 45 + 5 = 50, so 5 segments are
            // placed at x = 0, 10, 20, 30 and 40.
            float minTotalDistance = 15 * stageCount + segmentPrefab.size / 2;
            float numSegments = Mathf.Ceil(minTotalDistance / segmentPrefab.size);

            for (int i = 0; i < numSegments; i++)
            {
                SideScrollerSegmentView segment = (SideScrollerSegmentView)Instantiate(segmentPrefab);
                // SetParent keeps world position, and the position set next is in world space.
                segment.transform.SetParent(this.transform);
                segment.transform.position = new Vector3(i * segment.size, 0, 0);
            }

        }

        public void UpdateAll()
        {
            if (scrollSpeed != 0)
            {
                transform.Translate(scrollSpeed, 0, 0,  Space.Self);
            }
        }
    }

}
