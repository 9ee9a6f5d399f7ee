/*
 * Shows a fighter's current active tactic and its timed tactics as pooled button views parented
 * under this object. Initialize subscribes to the fighter's tacticRunner events, and each event
 * rebuilds its own group of buttons: the old buttons are finalized and returned to a pool shared
 * by all instances, then new ones are taken and initialized from the new tactic list. The timed
 * and active groups each have their own tactic and button lists, so one group can change without
 * touching the other.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class MoveStackView : MonoBehaviour
    {
        /// <summary>
        /// When false, the current active tactic is never added, so the active group stays empty.
        /// </summary>
        private bool showActive;
        /// <summary>
        /// When true, every timed tactic is skipped, so no timed buttons are ever created.
        /// </summary>
        private bool left;
        private List<TimedTactic> timedTactics;
        private List<Tactic> activeTactics;
        private List<TacticButtonView> timedTacticButtons;
        private List<TacticButtonView> activeTacticButtons;
        /// <summary>
        /// Static, so every MoveStackView draws from and returns to the same pool; it is created by
        /// whichever instance wakes first.
        /// </summary>
        private static GameObjectPool tacticButtonPool;

        private void Awake()
        {
            // Only the first instance pre-warms the pool: it takes four buttons, marks each
            // onMoveStack, then returns all four so later Get calls can reuse them.
            if (tacticButtonPool == null)
            {
                tacticButtonPool = new GameObjectPool(new TacticButtonFactory("Prefabs/TacticButton"));
                var tmp = new TacticButtonView[4];
                for (var i = 0; i < 4; i++)
                {
                    var instance = tacticButtonPool.Get<TacticButtonView>();
                    instance.onMoveStack = true;
                    tmp[i] = instance;
                }
                for (var i = 0; i < 4; i++)
                    tacticButtonPool.Return(tmp[i].gameObject);
            }
        }

        /// <summary>
        /// Must run before any event or FinalizeAll, because the lists are null until it assigns
        /// them.
        /// </summary>
        public void Initialize(Fighter fighter, bool left, bool showActive)
        {
            this.activeTactics = new List<Tactic>();
            this.timedTactics = new List<TimedTactic>();
            this.timedTacticButtons = new List<TacticButtonView>();
            this.activeTacticButtons = new List<TacticButtonView>();
            this.left = left;
            this.showActive = showActive;
            fighter.tacticRunner.OnActiveTacticsChange += Fighter_OnTacticQueueChange;
            fighter.tacticRunner.OnTimedTacticsChange += Fighter_OnTimedTacticsChange;
        }

        /// <summary>
        /// Timed tactics are added in the order active, passive, then flags, so their indices
        /// follow that order. For example, one active, no passive and two flags give buttons
        /// indexed 0, 1 and 2.
        /// </summary>
        private void Fighter_OnTimedTacticsChange(TimedActiveTactic timedActiveTactic, TimedPassiveTactic timedPassiveTactic, SetFlag[] flagTactics)
        {
            this.DeleteTimedButtons();
            this.timedTactics.Clear();
            if (timedActiveTactic != null && !left)
                this.timedTactics.Add(timedActiveTactic);
            if (timedPassiveTactic != null && !left)
                this.timedTactics.Add(timedPassiveTactic);
            if (flagTactics.Length > 0 && !left)
            {
                for (var i = 0; i < flagTactics.Length; i++)
                {
                    var flag = flagTactics[i];
                    this.timedTactics.Add(flag);
                }
            }
            this.CreateTimedButtons();
        }

        /// <summary>
        /// The queue argument is not used, so at most one active button exists at a time.
        /// </summary>
        private void Fighter_OnTacticQueueChange(Tactic currentTactic, Tactic[] queue)
        {
            this.DeleteActiveButtons();
            this.activeTactics.Clear();
            if (currentTactic != null && this.showActive)
            {
                // Tactics with the ids "electrify" or "reflect" are never shown, even when
                // showActive is true.
                switch (currentTactic.Id)
                {
                    case "electrify":
                    case "reflect":
                        break;
                    default:
                        this.activeTactics.Add(currentTactic);
                        break;
                }
            }
            this.CreateActiveButtons();
        }

        /// <summary>
        /// Each button is finalized before it goes back to the pool, and the list is then replaced
        /// so the returned buttons are no longer referenced.
        /// </summary>
        private void DeleteTimedButtons()
        {
            for (var i = 0; i < this.timedTacticButtons.Count; i++)
            {
                this.timedTacticButtons[i].FinalizeAll();
                tacticButtonPool.Return(this.timedTacticButtons[i].gameObject);
            }
            this.timedTacticButtons = new List<TacticButtonView>();
        }

        private void CreateTimedButtons()
        {
            for (var i = 0; i < this.timedTactics.Count; i++)
            {
                var button = this.CreateTacticButtonView();
                button.Initialize(this.timedTactics[i], i, false);
                this.timedTacticButtons.Add(button);
            }
        }

        private void DeleteActiveButtons()
        {
            for (var i = 0; i < this.activeTacticButtons.Count; i++)
            {
                this.activeTacticButtons[i].FinalizeAll();
                tacticButtonPool.Return(this.activeTacticButtons[i].gameObject);
            }
            this.activeTacticButtons = new List<TacticButtonView>();
        }

        private void CreateActiveButtons()
        {
            for (var i = 0; i < this.activeTactics.Count; i++)
            {
                var button = this.CreateTacticButtonView();
                button.Initialize(this.activeTactics[i], i, false);
                this.activeTacticButtons.Add(button);
            }
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        TacticButtonView CreateTacticButtonView()
        {
            // The parent is set with worldPositionStays false, and anchoredPosition is reset to
            // zero, so a reused button is laid out from this view rather than from its previous
            // placement.
            var button = tacticButtonPool.Get<TacticButtonView>();
            button.transform.SetParent(transform, false);
            button.gameObject.SetActive(true);
            button.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            return button;
        }

        /// <summary>
        /// Returns both groups of buttons to the shared pool.
        /// </summary>
        public void FinalizeAll()
        {
            this.DeleteTimedButtons();
            this.DeleteActiveButtons();
        }
    }
}
