/*
 * Free crate widget that switches between a cooldown sub-panel and an available sub-panel, based
 * on the two crates' unlocking and unlocked flags. Initialize stores both CapsuleData objects and
 * picks a starting state. It then subscribes CheckForStateChange to the shared one-second tick,
 * which moves the panel between states as the flags change. ChangeState hides both sub-panels and
 * activates the one that matches. The nested Factory builds the view and initializes it in one
 * step. Clicks are passed on through the FreeCrateClick event.
 */
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class FreeCrateView : ViewBase 
    {
        public delegate void FreeCrateClickEventHandler ();
        public event FreeCrateClickEventHandler FreeCrateClick;

        /// <summary>
        /// Starts as State.None until the first ChangeState call and is used to avoid re-activating
        /// a state that is already shown.
        /// </summary>
        private State state;

        [Inject("PopupLayer")] private IViewContainer parent;

        [SerializeField] private FreeCrateCooldownState freeCrateCooldownState;
        [SerializeField] private FreeCrateAvailableState freeCrateAvailableState;

        public override ViewType ViewType { get { return ViewType.FreeCrateView; } }

        public CapsuleData Crate0Data { get; private set; }
        public CapsuleData Crate1Data { get; private set; }

        public void Initialize(CapsuleData crate0Data, CapsuleData crate1Data)
        {
            Crate0Data = crate0Data;
            Crate1Data = crate1Data;

            // Cooldown is chosen only when both crates are unlocking.
            if (Crate0Data.IsUnlocking && Crate1Data.IsUnlocking)
            {
                ChangeState(State.FreeCrateCooldown);
            }

            // This runs after the cooldown check. If one crate is unlocked while both also report
            // unlocking, the available state replaces the cooldown state. If neither condition
            // holds, no sub-panel is activated here.
            if (Crate0Data.IsUnlocked || Crate1Data.IsUnlocked)
            {
                ChangeState(State.FreeCrateAvailable);
            }

            // The per-second check lets the panel move from cooldown to available with no outside
            // call; an earlier subscription is removed first, and the last in OnDestroy.
            TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;
            TimeManager.Instance.OnOneSecondTick += CheckForStateChange;
        }

        void CheckForStateChange()
        {
            if (Crate0Data == null)
            {
                return;
            }

            // Transitions happen only when the state actually differs. Re-activating the cooldown
            // panel every second would rewrite its text and re-run its tick subscription. When
            // neither condition holds, the current state is kept.
            if (Crate0Data.IsUnlocking && Crate1Data.IsUnlocking && (state != State.FreeCrateCooldown))
            {
                ChangeState(State.FreeCrateCooldown);
            }
            else if (Crate0Data.IsUnlocked || Crate1Data.IsUnlocked)
            {
                if (state != State.FreeCrateAvailable)
                {
                    ChangeState(State.FreeCrateAvailable);
                }
            }
        }

        /// <summary>
        /// Both sub-panels are hidden first so at most one is visible afterwards. The null checks
        /// let either serialized reference be left unassigned.
        /// </summary>
        private void ChangeState(State state)
        {
            this.state = state;

            if (freeCrateCooldownState != null)
            {
                freeCrateCooldownState.Hide();
            }

            if (freeCrateAvailableState != null)
            {
                freeCrateAvailableState.Hide();
            }

            switch (state)
            {
                case State.FreeCrateCooldown:

                    if (freeCrateCooldownState != null)
                    {
                        freeCrateCooldownState.Activate(Crate0Data, Crate1Data);
                    }


                    break;
                case State.FreeCrateAvailable:

                    if (freeCrateAvailableState != null)
                    {
                        freeCrateAvailableState.Activate(Crate0Data, Crate1Data);
                    }

                    break;
            }
        }

        /// <summary>
        /// Raises FreeCrateClick only when a handler is attached, so a click with no listeners does
        /// nothing.
        /// </summary>
        public void OnClick()
        {
            if (FreeCrateClick != null)
            {
                FreeCrateClick();
            }
        }

        protected override void OnDestroy()
        {
    		TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;
    		base.OnDestroy();
        }

        public class Factory : GameObjectFactory<FreeCrateView>
        {
            /// <summary>
            /// Initialize runs immediately after creation, so the returned view already shows the
            /// state that matches the crate data.
            /// </summary>
            public FreeCrateView Create(CapsuleData crate0Data, CapsuleData crate1Data)
            {
                FreeCrateView newView = base.Create();
                newView.Initialize(crate0Data, crate1Data);
                return newView;
            }
        }

        private enum State
        {
            None,
            FreeCrateCooldown,
            FreeCrateAvailable
        }
    }
}
