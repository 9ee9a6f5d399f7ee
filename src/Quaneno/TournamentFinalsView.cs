/*
 * Builds the finals bracket as rows of fight slots, one row per level from maxLevel down to
 * minLevel, with 2^level slots in each row. Each slot instantiates the fightView prefab and looks
 * up the fight whose index matches the slot's heap-style position. It is initialized with that
 * fight's entry from the supplied losers map, and its click events are re-raised through this
 * view's own selection events.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TournamentFinalsView : MonoBehaviour
    {
        public delegate void FightSelectedEventHandler(TournamentFightData fight);

        public delegate void LiveWatchSelectedEventHandler(TournamentFightData fight);

        public delegate void WatchSelectedEventHandler(TournamentFightData fight);

        public ScrollRect scrollRect;

        public GameObject horizontalMatchRow;

        public TournamentFightView fightView;

        public RectTransform container;

        private List<TournamentFightView> tournamentFightViews;

        public event FightSelectedEventHandler OnFightSelected;

        public event WatchSelectedEventHandler OnWatchSelected;

        public event LiveWatchSelectedEventHandler OnLiveWatchSelected;

        public void Initialize(TournamentFightData[] fights,
            int minLevel,
            int maxLevel,
            Dictionary<TournamentFightData, int> losers)
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are added.
            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            int fighterId = Global.User.Fighter.Id;
            int bracketWidth = 280;

            int count = 0;

            // Each level row gets 350 units of height; for example, levels 0 to 2 make an area
            // 1150 wide and 1050 high.
            container.sizeDelta = new Vector2(1150, (maxLevel - minLevel + 1) * 350);

            tournamentFightViews = new List<TournamentFightView>();

            for (int j = maxLevel; j >= minLevel; j--)
            {
                GameObject horizontalMatchRowClone = (GameObject)Instantiate(horizontalMatchRow);
                horizontalMatchRowClone.transform.SetParent(transform, false);

                int elementCount = (int)Mathf.Pow(2, j);

                for (int i = 0; i < elementCount; i++)
                {
                    // Slots are numbered level by level: level 0 holds index 0, level 1 holds 1
                    // and 2, and level 2 holds 3 to 6, so slot i of row j is 2^j - 1 + i.
                    int level = (int)Mathf.Pow(2, j) - 1 + i;

                    TournamentFightView fightViewInstance = Instantiate(fightView);
                    fightViewInstance.transform.SetParent(horizontalMatchRowClone.transform, false);

                    // If no fight has this index, the slot is never initialized and keeps a null
                    // FightData; if several fights match, the last one is applied.
                    for (int k = 0; k < fights.Length; k++)
                    {
                        if (fights[k].index == level)
                        {
                            // The top row gets no connector. Each lower row gets half of a running
                            // width that doubles per row, so with maxLevel 2 the rows at levels 1
                            // and 0 get 280 and 560.
                            fightViewInstance.Initialize(
                                fights[k],
                                fighterId,
                                bracketWidth / 2,
                                j < maxLevel,
                                losers.ContainsKey(fights[k]) ? losers[fights[k]] : -1);
                        }
                    }

                    fightViewInstance.OnFightClicked += Fight_OnFightClicked;
                    fightViewInstance.OnWatchClicked += Fight_OnWatchClicked;
                    fightViewInstance.OnLiveWatchClicked += Fight_OnLiveWatchClicked;

                    tournamentFightViews.Add(fightViewInstance);
                }

                count++;
                bracketWidth *= 2;
            }
        }

        /// <summary>
        /// Passes a slot's fight click unchanged to this view's subscribers, if there are any.
        /// </summary>
        private void Fight_OnFightClicked(TournamentFightData fight)
        {
            if (OnFightSelected != null)
            {
                OnFightSelected.Invoke(fight);
            }
        }

        private void Fight_OnWatchClicked(TournamentFightData fight)
        {
            if (OnWatchSelected != null)
            {
                OnWatchSelected.Invoke(fight);
            }
        }

        private void Fight_OnLiveWatchClicked(TournamentFightData fight)
        {
            if (OnLiveWatchSelected != null)
            {
                OnLiveWatchSelected.Invoke(fight);
            }
        }
    }
}
