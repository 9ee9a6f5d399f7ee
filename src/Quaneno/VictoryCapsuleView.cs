/*
 * Switches the victory capsule between three child states. Rewarded is used while the user has
 * pending victory rewards, Cooldown while the fighter's reward date is at or after the
 * server-adjusted now, and InProgress otherwise. Initialize picks the first state and subscribes a
 * once-per-second check that moves only between Cooldown and InProgress; Rewarded is reached only
 * through Initialize or UpdateState. HideMarkersAfter, RevealResultIcon and UpdateState let a
 * caller hold the meter at its previous value, reveal markers one by one, then animate into
 * Rewarded.
 */
using System;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class VictoryCapsuleView : ViewBase
    {
        public class Factory : GameObjectFactory<VictoryCapsuleView>
        {
            public VictoryCapsuleView Create(User user)
            {
                var instance = Create();
                instance.Initialize(user);
                return instance;
            }
        }

        private State state;
        [Inject("PopupLayer")]
        private IViewContainer parent;
        [SerializeField] private VictoryCapsuleInProgressState victoryCapsuleInProgressState;
        [SerializeField] private VictoryCapsuleRewardedState victoryCapsuleRewardedState;
        [SerializeField] private VictoryCapsuleCooldownState victoryCapsuleCooldownState;
        [SerializeField] private Image victoryCapsuleImage;
        private DateTime victoryRewardCooldownDate;
        /// <summary>
        /// Set by HideMarkersAfter. If Initialize runs while it is set, InProgress is forced even
        /// when rewards are pending, so the meter can be animated first.
        /// </summary>
        private bool deferUpdateState;

        public override ViewType ViewType
        {
            get
            {
                return ViewType.VictoryCapsuleView;
            }
        }

        public event VictoryCapsuleClickEventHandler VictoryCapsuleClick;
        public event ChangeToRewardedStateEventHandler ChangeToRewardedState;
        public event ChangeToWaitStateEventHandler ChangeToWaitState;
        public User User { private set; get; }

        public void Initialize(User user)
        {
            User = user;
            var victoryReward = KeyExtensions.ToStaticModel<SMReward>("reward_victory");
            var sprite = CrateAssetBuilder.GetSmallSprite(victoryReward, 11);
            victoryCapsuleImage.sprite = sprite;
            victoryCapsuleImage.SetNativeSize();

            if (deferUpdateState)
            {
                deferUpdateState = false;
                // Both branches that raise nothing skip ChangeToRewardedState; only the immediate
                // Rewarded branch raises it here.
                ChangeState(State.InProgress);
            }
            else if (User.VictoryRewards.Length > 0)
            {
                ChangeState(State.Rewarded);
                if (ChangeToRewardedState != null)
                {
                    ChangeToRewardedState();
                }
            }
            else
            {
                victoryRewardCooldownDate = User.Fighter.VictoryRewardCooldownDate;
                // CompareTo >= 0 means a cooldown date equal to now still counts as Cooldown.
                if (User.Fighter.HasVictoryRewardDate && victoryRewardCooldownDate.CompareTo(DateUtils.GetUTCNowWithServerOffset()) >= 0)
                {
                    ChangeState(State.Cooldown);
                }
                else
                {
                    ChangeState(State.InProgress);
                }
            }

            // Polls once per second for the cooldown to expire or start; an earlier subscription is
            // removed first, and the last in OnDestroy.
            TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;
            TimeManager.Instance.OnOneSecondTick += CheckForStateChange;
        }

        public void OnVictoryCapsuleOpen()
        {
            if (ChangeToWaitState != null)
            {
                ChangeToWaitState();
            }
        }

        private void CheckForStateChange()
        {
            // While rewards are pending the tick changes nothing, leaving Rewarded or a deferred
            // InProgress in place.
            if (User.VictoryRewards.Length < 1)
            {
                victoryRewardCooldownDate = User.Fighter.VictoryRewardCooldownDate;
                if (User.Fighter.HasVictoryRewardDate && victoryRewardCooldownDate.CompareTo(DateUtils.GetUTCNowWithServerOffset()) >= 0)
                {
                    // Transitions only on a change of state, so Activate and its subscriptions are
                    // not redone every second.
                    if (state != State.Cooldown) ChangeState(State.Cooldown);
                }
                else if (state != State.InProgress)
                {
                    ChangeState(State.InProgress);
                }
            }
        }

        /// <summary>
        /// Every state is hidden first, so exactly one is active afterwards. The null checks
        /// tolerate unassigned serialized references.
        /// </summary>
        private void ChangeState(State state)
        {
            this.state = state;
            if (victoryCapsuleInProgressState != null)
            {
                victoryCapsuleInProgressState.Hide();
            }
            if (victoryCapsuleRewardedState != null)
            {
                victoryCapsuleRewardedState.Hide();
            }
            if (victoryCapsuleCooldownState != null)
            {
                victoryCapsuleCooldownState.Hide();
            }
            if (victoryCapsuleImage != null)
            {
                victoryCapsuleImage.enabled = false;
            }
            switch (state)
            {
                case State.InProgress:
                    if (victoryCapsuleInProgressState != null)
                    {
                        victoryCapsuleInProgressState.Activate(User);
                        // This view enables the shared capsule image only for InProgress.
                        victoryCapsuleImage.enabled = true;
                    }
                    break;
                case State.Rewarded:
                    if (victoryCapsuleRewardedState != null)
                    {
                        victoryCapsuleRewardedState.Activate(User);
                    }
                    break;
                case State.Cooldown:
                    if (victoryCapsuleCooldownState != null)
                    {
                        victoryCapsuleCooldownState.Activate(User);
                    }
                    break;
            }
        }

        public void OnClick()
        {
            if (VictoryCapsuleClick != null)
            {
                VictoryCapsuleClick();
            }
        }

        public void OnInfoClick(RectTransform source)
        {
            ViewUtils.ShowInfoPopup(victoryCapsuleImage.GetComponent<RectTransform>(), "victory_crate_info", PopupOrientation.Up, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TimeManager.Instance.OnOneSecondTick -= CheckForStateChange;
        }

        /// <summary>
        /// Must run before Initialize for the defer flag to take effect there; it also asks the
        /// in-progress state to hide the new markers.
        /// </summary>
        public void HideMarkersAfter()
        {
            deferUpdateState = true;
            victoryCapsuleInProgressState.HideMarkersAfter();
        }

        public RectTransform GetVictoryMarkerAt(int index)
        {
            return victoryCapsuleInProgressState.GetMarkerTransformAt(index);
        }

        public void RevealResultIcon(int index)
        {
            victoryCapsuleInProgressState.RevealMarker(index);
        }

        /// <summary>
        /// Clears the deferral. Rewards move to Rewarded through AnimateToReward rather than
        /// ChangeState, and with no rewards the one-second check governs the state.
        /// </summary>
        public void UpdateState()
        {
            deferUpdateState = false;
            if (state != State.Rewarded && User.VictoryRewards.Length > 0)
            {
                AnimateToReward();
            }
        }

        private void AnimateToReward()
        {
            // state is set first, so a repeated UpdateState or a tick during the flash sees
            // Rewarded. ChangeToRewardedState fires only after the flash-in completes.
            state = State.Rewarded;
            victoryCapsuleInProgressState.Hide();
            victoryCapsuleCooldownState.Hide();
            victoryCapsuleRewardedState.Activate(User);
            victoryCapsuleRewardedState.Flash(() =>
            {
                if (ChangeToRewardedState != null)
                {
                    ChangeToRewardedState();
                }
            });
        }

        public delegate void VictoryCapsuleClickEventHandler();
        public delegate void ChangeToRewardedStateEventHandler();
        public delegate void ChangeToWaitStateEventHandler();

        private enum State
        {
            InProgress, Rewarded, Cooldown
        }
    }
}
