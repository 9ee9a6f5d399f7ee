/*
 * Shows a capsule's training progress by switching between an in-progress and a complete child
 * state. Initialize stores the CapsuleData and picks a state from IsUnlocking and IsUnlocked. It
 * also subscribes a one-second tick that re-checks those flags, so the view reaches the complete
 * state when unlocking ends without being rebuilt. ChangeState hides both children before
 * activating the chosen one. Clicks are forwarded through the TrainingClick event, and the nested
 * factory creates and initializes the view in one call.
 */
using Zenject;
using UnityEngine;
using TMPro;
using Pellabex.UI;
using Pellabex.Utils.Extensions;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
    public class TrainingView : ViewBase
    {
        // ***************************************************************************
        // DELEGATES //////////////////////////////////////////////////////////////////
        // ***************************************************************************
        public delegate void TrainingClickEventHandler();

        // ***************************************************************************
        // VARIABLES //////////////////////////////////////////////////////////////////
        // ***************************************************************************
        private State state;
        
        // reference to the parent container
        //
        [Inject("PopupLayer")]
        private IViewContainer parent;

        // ***************************************************************************
        // PUBLIC PROPERTIES //////////////////////////////////////////////////////////
        // ***************************************************************************
        public override ViewType ViewType
        {
            get
            {
                return ViewType.TrainingView;
            }
        }

        // Data to pass into the view
        //
        public CapsuleData Data { get; private set; }

        // ***************************************************************************
        // INSPECTOR //////////////////////////////////////////////////////////////////
        // ***************************************************************************        
        [SerializeField]
        private TrainingInProgressState trainingInProgressState;

        [SerializeField]
        private TrainingCompleteState trainingCompleteState;

        // ***************************************************************************
        // PUBLIC EVENTS //////////////////////////////////////////////////////////////
        // ***************************************************************************
        public event TrainingClickEventHandler TrainingClick;

        public void Initialize(CapsuleData data)
        {
            Data = data;

            // Both checks run in order, so if both flags are set the complete state wins; if
            // neither is set, no child state is activated here.
            if (Data.IsUnlocking)
            {
                ChangeState(State.TrainingInProgress);
            }
            
            if (Data.IsUnlocked)
            {
                ChangeState(State.TrainingComplete);
            }

            // Removes any earlier handler before subscribing, so repeated calls (such as each
            // controller refresh) keep a single handler, which OnDestroy removes.
            TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;
            TimeManager.Instance.OnOneSecondTick += CheckForStateChange;
        }

        private void CheckForStateChange()
        {
            if (Data == null)
            {
                return;
            }

            // Switches only when a flag disagrees with the current state, so a child is not
            // re-activated on every tick.
            if (Data.IsUnlocking && state != State.TrainingInProgress)
            {
                ChangeState(State.TrainingInProgress);
            }

            else if (Data.IsUnlocked && state != State.TrainingComplete)
            {
                ChangeState(State.TrainingComplete);
            }
        }

        private void ChangeState(State state)
        {
            // Stored before activation so the next tick's CheckForStateChange compares against the
            // new state.
            this.state = state;

            // Both children are hidden first so only the chosen one is visible afterwards; a value
            // matching no case leaves both hidden.
            trainingInProgressState.Hide();
            trainingCompleteState.Hide();

            switch (state)
            {
                case State.TrainingInProgress:
                    trainingInProgressState.Activate(Data);
                    break;

                case State.TrainingComplete:
                    trainingCompleteState.Activate(Data);
                    break;
            }
        }
        
        public void OnClick()
        {
            // The event is null when nothing has subscribed, so this check avoids a
            // NullReferenceException.
            if (TrainingClick != null)
            {
                TrainingClick();
            }
        }

        protected override void OnDestroy()
        {
            // TimeManager.Instance outlives the view and would otherwise keep calling
            // CheckForStateChange on a destroyed object.
            TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;

            base.OnDestroy();
        }

        private enum State
        {
            /// <summary>
            /// This is the default value of the state field, so before any ChangeState the view
            /// counts as in progress.
            /// </summary>
            TrainingInProgress = 0,
            TrainingComplete = 1
        }

        // ***************************************************************************
        // FACTORY ////////////////////////////////////////////////////////////////////
        // ***************************************************************************
        public new class Factory : GameObjectFactory<TrainingView>
        {
            public TrainingView Create(CapsuleData capsuleData)
            {
                // Initialize runs right after creation, so the returned view already holds Data
                // and its tick subscription.
                var view = Create();
                view.Initialize(capsuleData);
                return view;
            }
        }
    }
}
