/*
 * Drives the post-fight results screen as a small state machine. Populate picks one transition
 * table by result screen type, resets to Start and advances. Each state's enter handler then
 * either schedules the next advance after a delay or waits for a child view's completion event
 * before calling NextState. GoToState runs the leaving state's exit handler and then the entered
 * state's enter handler, both looked up in the active table. The reward stage shows a crate, an
 * instant card, a fighter unlock, map loot or gold, and each non-gold path ends in the gold step,
 * which advances. OK taps skip the current stage, or raise OnOKButton in Finish; the Factory
 * builds the view and makes it the active view of the injected upper-layer container.
 */
using System;
using System.Collections.Generic;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Pellabex.Quaneno
{
    public class FightResultView : ViewBase
    {
        public delegate void OkButtonEventHandler();
        /// <summary>
        /// Raised by Exit when OK is tapped while the screen is in Finish; exiting is then set, so
        /// further taps are ignored until the next Populate runs OnStart.
        /// </summary>
        public event OkButtonEventHandler OnOKButton;

        public delegate void FighterUnlockEventHandler();
        /// <summary>
        /// Forwarded from rankResultsPanel's own OnFighterUnlock event through
        /// RankResultsPanel_OnFighterUnlock.
        /// </summary>
        public event FighterUnlockEventHandler OnFighterUnlock;

        public class Factory : GameObjectFactory<FightResultView>, IViewFactory
        {
            [Inject("UpperLayer")]
            private IViewContainer parent;

            /// <summary>
            /// Creation and activation happen together, so every view made here, including through
            /// Build, is already the upper layer's active view when returned.
            /// </summary>
            public override FightResultView Create()
            {
                var view = base.Create();
                parent.SetActiveView(view);
                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }


        /// <summary>
        /// Stages of the screen. A state's entry in a transition table holds the handlers run on
        /// entering and leaving it and the state NextState moves to from it. None is a key in no
        /// table built by Initialise, so entering it runs nothing and the sequence stops there.
        /// </summary>
        public enum FightResultScreenState
        {
            Start,
            FightResult,
            Rank,
            TutorialProgress,
            Reward,
            Finish,
            None,
            RoundResults,
            FighterNames
        }

        [SerializeField]
        private Image vignette;

        [SerializeField]
        private FightResultCapsuleView capsule3dPrefab;

        [SerializeField]
        private TextMeshProUGUI capsuleTypeText;

        [SerializeField]
        private FightResultWinnerView winnerTextContainer;

        [SerializeField]
        private FighterNamesContainerView fighterNamesContainerView;

        [SerializeField]
        private RankResultsPanel rankResultsPanel;

        [SerializeField]
        private UnityEngine.UI.Image tournamentIcon;

        [SerializeField]
        private GameObject victoryFireworks;

        [SerializeField]
        private TutorialProgressResultView tutorialProgressBar;

        [SerializeField]
        private FightResultFighterUnlockView fighterUnlockView;

        [SerializeField]
        private FightResultCardRewardView cardRewardView;

        [SerializeField]
        private GameObject goldReward;

        [SerializeField]
        private TextMeshProUGUI goldAmountText;

        [SerializeField]
        private TextMeshProUGUI okButtonText;

        [SerializeField]
        private Button okButton;

        /// <summary>
        /// One table entry: OnEnter runs when the keyed state is entered, OnExit when it is left,
        /// and NextState names the following state. A positive Delay makes NextState wait that many
        /// seconds through CoroutineManager; Delay defaults to 0, so the move is immediate.
        /// </summary>
        private class StateChange
        {
            public StateChange(
                FightResultScreenState nextState,
                Action onEnter,
                Action onExit = null,
                float delay = 0f)
            {
                NextState = nextState;
                OnEnter = onEnter;
                OnExit = onExit;
                Delay = delay;
            }


            public FightResultScreenState NextState { get; private set; }

            public Action OnEnter { get; private set; }

            public Action OnExit { get; private set; }

            public float Delay { get; private set; }
        }

        /// <summary>
        /// Crate instance made by ShowRewardCrate; Deactivate destroys its object, Hide hides it
        /// and drops the reference, and ShowCapsule needs it to be set.
        /// </summary>
        private FightResultCapsuleView capsule3d;
        private FightResultData fightResultViewData;
        /// <summary>
        /// Transition tables are built once by Initialise. activeStateMap points at one of them,
        /// chosen by Populate, and NextState and GoToState read only that one, so Populate must run
        /// before any advance.
        /// </summary>
        private Dictionary<FightResultScreenState, StateChange> stateActionMap;
        private Dictionary<FightResultScreenState, StateChange> tournamentStateActionMap;
        private Dictionary<FightResultScreenState, StateChange> tutorialStateActionMap;
        private Dictionary<FightResultScreenState, StateChange> trainingStateActionMap;
        private Dictionary<FightResultScreenState, StateChange> replayActionMap;
        private Dictionary<FightResultScreenState, StateChange> scrollerActionMap;
        private Dictionary<FightResultScreenState, StateChange> mapVsActionMap;
        private Dictionary<FightResultScreenState, StateChange> activeStateMap;

        /// <summary>
        /// Defaults to Start, the first enum member, before the first Populate.
        /// </summary>
        private FightResultScreenState currentState;
        private List<GameObject> menuVictoryObjects;
        /// <summary>
        /// Set by Exit and cleared by OnStart; while set, OnOkClick does nothing.
        /// </summary>
        private bool exiting;
        /// <summary>
        /// Handle of the latest timed advance from a fight-result or gold stage, kept so OnOkClick
        /// can stop it before advancing by hand.
        /// </summary>
        private Coroutine stageDelayCall;

        public override void Initialise()
        {
            base.Initialise();

            // Default sequence: Start, FightResult, Rank, Reward, Finish, then None. Rank's exit
            // handler runs as Reward is entered, so the rank panel slides out before the reward
            // shows.
            stateActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Rank, OnEnterFightResult)},
                {FightResultScreenState.Rank, new StateChange(FightResultScreenState.Reward, OnEnterRank, OnExitRank)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Same sequence and handlers as the default table, used for tournament observer and VS
            // results.
            tournamentStateActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Rank, OnEnterFightResult)},
                {FightResultScreenState.Rank, new StateChange(FightResultScreenState.Reward, OnEnterRank, OnExitRank)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Tutorial fights show the tutorial progress bar in place of rank, and FightResult
            // uses the tutorial handler, which always reports a win.
            tutorialStateActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.TutorialProgress, OnEnterFightResultTutorial)},
                {FightResultScreenState.TutorialProgress, new StateChange(FightResultScreenState.Reward, OnEnterTutorialProgress,OnExitTutorialProgress)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Map scroller results skip rank and go from the scroller fight-result handler
            // straight to Reward.
            scrollerActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Reward, OnEnterFightResultsScroller)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Training skips rank: FightResult, Reward, Finish.
            trainingStateActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Reward, OnEnterFightResult)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Replays show only the result and then Finish, with no rank or reward stage.
            replayActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Finish, OnEnterFightResult)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };

            // Map VS matches follow the same FightResult, Reward, Finish path as training.
            mapVsActionMap = new Dictionary<FightResultScreenState, StateChange>
            {
                {FightResultScreenState.Start, new StateChange(FightResultScreenState.FightResult, OnStart)},
                {FightResultScreenState.FightResult, new StateChange(FightResultScreenState.Reward, OnEnterFightResult)},
                {FightResultScreenState.Reward, new StateChange(FightResultScreenState.Finish, OnEnterReward)},
                {FightResultScreenState.Finish, new StateChange(FightResultScreenState.None, OnEnterFinish)},
            };
            // Sets the button label from the "ok" locale key.
            okButtonText.SetLocale("ok");
        }

        /// <summary>
        /// Start's enter handler, run by ResetState on every Populate: clears the exit flag so OK
        /// taps work again and hides every panel left from a previous showing.
        /// </summary>
        private void OnStart()
        {
            exiting = false;
            HideAllResults();
        }

        /// <summary>
        /// Turns off every result element, including the OK button and vignette, so each stage
        /// shows only what its own handler enables.
        /// </summary>
        private void HideAllResults()
        {
            HideVictoryFireworks();
            HideFighterResults();
            ClearRoundResults();
            HideFightResultsText();
            HideReward();
            HideRankResults();
            HideCapsuleTypeText();
            HideOkButton();
            HideGoldReward();
            HideFighterUnlock();
            HideCardReward();
            HideTutorialProgress();
        }

        /// <summary>
        /// Resets the names panel's position and round icons; HideFighterResults also hides the
        /// panel.
        /// </summary>
        private void ClearRoundResults()
        {
            fighterNamesContainerView.ResetPosition();
            fighterNamesContainerView.ResetIcons();
        }

        /// <summary>
        /// Destroys the crate instance, if any, before the base deactivation; Hide only hides it.
        /// </summary>
        public override void Deactivate()
        {
            if (capsule3d != null)
            {
                Destroy(capsule3d.gameObject);
            }
            base.Deactivate();
        }

        /// <summary>
        /// Entry point for showing a result. It stores the data read by every stage handler and
        /// selects the table by result screen type, with unlisted types using the default table.
        /// ResetState then enters Start and NextState moves on to FightResult. For example,
        /// TournamentReplay selects replayActionMap, so the run is Start, FightResult, Finish.
        /// </summary>
        public void Populate(FightResultData fightResultViewData)
        {
            this.fightResultViewData = fightResultViewData;
            // Removing before adding keeps exactly one forwarding subscription however many times
            // Populate runs.
            rankResultsPanel.OnFighterUnlock -= RankResultsPanel_OnFighterUnlock;
            rankResultsPanel.OnFighterUnlock += RankResultsPanel_OnFighterUnlock;
            SetTournamentStatus(fightResultViewData);

            switch (fightResultViewData.resultScreenType)
            {
                case ResultScreenType.Tutorial:
                    activeStateMap = tutorialStateActionMap;
                    break;
                case ResultScreenType.Training:
                    activeStateMap = trainingStateActionMap;
                    break;
                case ResultScreenType.TournamentReplay:
                    activeStateMap = replayActionMap;
                    break;
                case ResultScreenType.TournamentObserver:
                case ResultScreenType.TournamentVS:
                    activeStateMap = tournamentStateActionMap;
                    break;
                case ResultScreenType.MapScroller:
                    activeStateMap = scrollerActionMap;
                    break;
                case ResultScreenType.MapVS:
                    activeStateMap = mapVsActionMap;
                    break;
                default:
                    activeStateMap = stateActionMap;
                    break;
            }


            // ResetState must come after the table is chosen, because GoToState looks up the Start
            // entry in the active table.
            ResetState();
            NextState();
        }

        private void SetTournamentStatus(FightResultData fightResultViewData)
        {
            // Only the three tournament result types show the tournament icon; all others hide it.
            bool isTournament = fightResultViewData.resultScreenType == ResultScreenType.TournamentObserver ||
                fightResultViewData.resultScreenType == ResultScreenType.TournamentReplay ||
                fightResultViewData.resultScreenType == ResultScreenType.TournamentVS;
            
            tournamentIcon.gameObject.SetActive(isTournament);
        }

        /// <summary>
        /// Re-raises the rank panel's unlock event to this view's subscribers, if there are any.
        /// </summary>
        void RankResultsPanel_OnFighterUnlock()
        {
            if (OnFighterUnlock != null)
            {
                OnFighterUnlock();
            }
        }


        /// <summary>
        /// Final stage: shows the OK button and vignette; the next tap then goes to Exit.
        /// </summary>
        private void OnEnterFinish()
        {
            ShowOkButton();
        }


        /// <summary>
        /// Fills the names panel from UserFighters and animates it in, advancing when the names
        /// animation finishes. Map scroller results put the player at index 0 and pass every other
        /// fighter's class id. Map VS passes index 1's name and class id. Observers see fighters 0
        /// and 1. Otherwise the player's fighter comes first and the other of the two second.
        /// </summary>
        private void OnEnterFighterNames()
        {
            fighterNamesContainerView.Clear();
            fighterNamesContainerView.Show();

            if (fightResultViewData.resultScreenType == ResultScreenType.MapScroller)
            {
                //Position 0 is always the player
                fighterNamesContainerView.SetInfo(
                    fightResultViewData.UserFighters[0],
                    null);
                // One slot per opponent, meaning every fighter after index 0; four fighters give
                // three class ids.
                string[] classIds = new string[fightResultViewData.UserFighters.Length - 1];
                for (int i = 1; i < fightResultViewData.UserFighters.Length; i++)
                {
                    classIds[i-1] =fightResultViewData.UserFighters[i].ClassId;
                }
                fighterNamesContainerView.SetMultipleOpponentsInfo(classIds);
            }
            else if (fightResultViewData.resultScreenType == ResultScreenType.MapVS)
            {
                //Position 0 is always the player
                fighterNamesContainerView.SetInfo(
                    fightResultViewData.UserFighters[0],
                    null);
                //Position 1 is always the opponent (even if won't be displayed)
                fighterNamesContainerView.SetOpponentName(fightResultViewData.UserFighters[1].Name);
                string[] classIds = new []{ fightResultViewData.UserFighters[1].ClassId };
                fighterNamesContainerView.SetMultipleOpponentsInfo(classIds);
            }
            else if (fightResultViewData.PlayerIsObserver)
            {
                fighterNamesContainerView.SetInfo(
                    fightResultViewData.UserFighters[0],
                    fightResultViewData.UserFighters[1]);
            }
            else
            {
                // With PlayerIndex 1, 1 - PlayerIndex is 0, so the pair is swapped to put the
                // player first.
                fighterNamesContainerView.SetInfo(
                    fightResultViewData.UserFighters[fightResultViewData.PlayerIndex],
                    fightResultViewData.UserFighters[1 - fightResultViewData.PlayerIndex]);
            }

            // The completion handler unsubscribes itself before advancing, so this event never
            // advances a later run twice.
            fighterNamesContainerView.NamesAnimationComplete += NamesFighterNamesContainerComplete;
            fighterNamesContainerView.AnimateIn();
        }

        private void NamesFighterNamesContainerComplete()
        {
            fighterNamesContainerView.NamesAnimationComplete -= NamesFighterNamesContainerComplete;
            NextState();
        }

        /// <summary>
        /// Builds one icon per round for each side. The round's winner gets that round's icon type
        /// and the other side gets Loss; a draw gives both sides Draw, and any other result type
        /// throws. The arrays are in fighter order, index 0 first. They are passed player first
        /// unless the player only observes, and the results animation's completion then advances.
        /// </summary>
        private void OnEnterRoundResults()
        {
            int roundCount = fightResultViewData.Result.RoundResults.Count;
            ResultIconViewType[] p1ResultIconViewTypes = new ResultIconViewType[roundCount];
            ResultIconViewType[] p2ResultIconViewTypes = new ResultIconViewType[roundCount];

            for (var i = 0; i < roundCount; i++)
            {
                var iconType = fightResultViewData.Result.RoundResults[i].ResultIconViewType;

                switch (fightResultViewData.Result.RoundResults[i].ResultType)
                {
                    case FightRoundResultType.Wins0:
                        p1ResultIconViewTypes[i] = iconType;
                        p2ResultIconViewTypes[i] = ResultIconViewType.Loss;
                        break;
                    case FightRoundResultType.Wins1:
                        p1ResultIconViewTypes[i] = ResultIconViewType.Loss;
                        p2ResultIconViewTypes[i] = iconType;
                        break;
                    case FightRoundResultType.Draw:
                        p1ResultIconViewTypes[i] = ResultIconViewType.Draw;
                        p2ResultIconViewTypes[i] = ResultIconViewType.Draw;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (fightResultViewData.PlayerIsObserver)
            {
                fighterNamesContainerView.SetResults(
                    p1ResultIconViewTypes,
                    p2ResultIconViewTypes);
            }
            else
            {
                // Example: PlayerIndex 1 and a Wins1 round with icon type X give p1 Loss and p2 X;
                // p2 is passed first, so the player's side shows X.
                fighterNamesContainerView.SetResults(
                    (fightResultViewData.PlayerIndex == 0) ? p1ResultIconViewTypes : p2ResultIconViewTypes,
                    (fightResultViewData.PlayerIndex == 0) ? p2ResultIconViewTypes : p1ResultIconViewTypes);
            }

            // As with the names panel, the completion handler removes itself before calling
            // NextState.
            fighterNamesContainerView.RoundResultAnimationComplete += OnRoundResultAnimationComplete;
            fighterNamesContainerView.AnimateResults();
        }

        private void OnRoundResultAnimationComplete()
        {
            fighterNamesContainerView.RoundResultAnimationComplete -= OnRoundResultAnimationComplete;
            NextState();
        }

        /// <summary>
        /// Chooses the headline. An observer sees draw, or the winner's name with fireworks; a
        /// participant sees draw, you_win with fireworks, or you_lose. After snapping the names
        /// panel to the winner, it schedules NextState in 2 seconds and keeps the handle so a tap
        /// can cancel it.
        /// </summary>
        private void OnEnterFightResult()
        {
            fighterNamesContainerView.Show();
            fighterNamesContainerView.FadeNames();
            bool showLoss = false;
            bool showVictoryFireworks = false;
            if (fightResultViewData.PlayerIsObserver)
            {
                if (fightResultViewData.IsDraw)
                {
                    winnerTextContainer.SetText(LocalisationManager.GetLocale("draw"));
                }
                else
                {
                    // WinnerIndex picks the named fighter from UserFighters.
                    winnerTextContainer.SetText(LocalisationManager.GetFormattedLocale(
                        "fighter_wins", 
                        fightResultViewData.UserFighters[fightResultViewData.WinnerIndex].Name));

                    showVictoryFireworks = true;
                }
            }
            else if (fightResultViewData.IsDraw)
            {
                winnerTextContainer.SetText(LocalisationManager.GetLocale("draw"));
            }
            else if (fightResultViewData.PlayerIsWinner)
            {
                winnerTextContainer.SetText(LocalisationManager.GetLocale("you_win"));
                showLoss = true;
                showVictoryFireworks = true;
            }
            else
            {
                winnerTextContainer.SetText(LocalisationManager.GetLocale("you_lose"));
                showLoss = true;
            }


            winnerTextContainer.Show();
            if (showVictoryFireworks)
            {
                ShowVictoryFireworks();
            }
            fighterNamesContainerView.SnapToWinner();
            stageDelayCall = CoroutineManager.Instance.DelayCall(NextState, 2f);
        }
        /// <summary>
        /// Scroller variant: no observer or draw branch, only a win with fireworks or a loss, then
        /// the same 2-second timed advance.
        /// </summary>
        private void OnEnterFightResultsScroller()
        {
            fighterNamesContainerView.Show();
            fighterNamesContainerView.FadeNames();
            if (fightResultViewData.PlayerIsWinner)
            {                
                winnerTextContainer.SetText(LocalisationManager.GetLocale("you_win"));
                ShowVictoryFireworks();
            }
            else
            {
                winnerTextContainer.SetText(LocalisationManager.GetLocale("you_lose"));

            }
            
            winnerTextContainer.Show();

            fighterNamesContainerView.SnapToWinner();
            stageDelayCall = CoroutineManager.Instance.DelayCall(NextState, 2f);
        }

        /// <summary>
        /// Tutorial variant: always shows you_win with fireworks, without fading the names, then
        /// the same 2-second timed advance.
        /// </summary>
        private void OnEnterFightResultTutorial()
        {
            fighterNamesContainerView.Show();
            
            winnerTextContainer.SetText(LocalisationManager.GetLocale("you_win"));
            

            winnerTextContainer.Show();
            ShowVictoryFireworks();
            fighterNamesContainerView.SnapToWinner();
            stageDelayCall = CoroutineManager.Instance.DelayCall(NextState, 2f);
        }
        
        /// <summary>
        /// Observers have no rank change, so they advance at once; this re-enters GoToState and
        /// runs Rank's exit handler before Reward's enter handler. Otherwise the completion handler
        /// is attached before the panel is shown and started from the player's rank points and
        /// rewarded Elo.
        /// </summary>
        private void OnEnterRank()
        {
            if (fightResultViewData.PlayerIsObserver)
            {
                NextState();
                return;
            }

            rankResultsPanel.OnComplete += OnRankAnimationComplete;
            rankResultsPanel.gameObject.SetActive(true);
            rankResultsPanel.Init(
                fightResultViewData.UserFighters[fightResultViewData.PlayerIndex].RankPoints,
                fightResultViewData.PlayerRewardedElo);
        }

        private void OnRankAnimationComplete()
        {
            rankResultsPanel.OnComplete -= OnRankAnimationComplete;

            NextState();
        }

        /// <summary>
        /// Waits for the progress bar's completion, whose handler unsubscribes itself and advances.
        /// </summary>
        private void OnEnterTutorialProgress()
        {
            tutorialProgressBar.OnComplete += OnTutorialProgressBarComplete;
            tutorialProgressBar.Init();
            ShowTutorialProgress();
        }

        /// <summary>
        /// Runs when TutorialProgress is left for Reward; when only gold follows, the bar is not
        /// slid out.
        /// </summary>
        private void OnExitTutorialProgress()
        {
            if (!GoldOnlyReward())
            {
                tutorialProgressBar.SlideOut();
            }
        }

        /// <summary>
        /// True only when there is a reward, its crate is hidden, and the reward's static model
        /// overrides neither equipment nor tactics, which is the case where ShowInstantReward falls
        /// through to gold.
        /// </summary>
        private bool GoldOnlyReward()
        {
            if (fightResultViewData.HasReward && fightResultViewData.CrateIsHidden())
            {
                var smReward = StaticModelManager.GetStaticModel<SMReward>()[fightResultViewData.Rewards[0].rewardId];
                return smReward.OverrideEquipments == null && smReward.OverrideTactics == null && true;
            }

            return false;
        }

        private void OnTutorialProgressBarComplete()
        {
            tutorialProgressBar.OnComplete -= OnTutorialProgressBarComplete;

            NextState();
        }


        /// <summary>
        /// Losers advance straight on. For a winner, the first match picks the reward: a hidden
        /// crate is shown at once, a visible crate gets the 3D capsule, then a map fighter unlock,
        /// then map loot, and otherwise gold alone. Each non-gold path waits for its view's
        /// completion and then runs GoldRewardAnimation, which advances.
        /// </summary>
        private void OnEnterReward()
        {
            if (!fightResultViewData.PlayerIsWinner)
            {
                NextState();
                return;
            }

            if (fightResultViewData.HasReward)
            {
                // Only the first reward entry is shown.
                var fighterRewardData = fightResultViewData.Rewards[0];
                var smReward = StaticModelManager.GetStaticModel<SMReward>()[fighterRewardData.rewardId];

                if (fightResultViewData.CrateIsHidden())
                {
                    ShowInstantReward(smReward);
                }
                else
                {
                    ShowRewardCrate(fighterRewardData, smReward);
                }
            }
            else if (Global.mapLastUnlockClassId != null)
            {
                AnimatedFighterUnlock();
            }
            else if (Global.mapLastNodeLoot != null)
            {
                ShowLootReward(Global.mapLastNodeLoot as CompleteMapNodeMessage);
            }
            else
            {
                GoldRewardAnimation();
            }
        }

        /// <summary>
        /// Shows the first looted equipment card, else the first looted tactic card, else only
        /// gold. Later entries with the same id overwrite the xp, so the last one wins: for
        /// equipment entries A (xp 10), B (xp 5), A (xp 30), the card shows A with xp 30.
        /// </summary>
        private void ShowLootReward(CompleteMapNodeMessage message)
        {
            if (message.lootEquipments.Length > 0)
            {
                FighterRewardEquipmentData equipmentReward = message.lootEquipments[0];

                for (int i = 1; i < message.lootEquipments.Length; i++)
                {
                    if (message.lootEquipments[i].id == equipmentReward.id)
                    {
                        equipmentReward.xp = message.lootEquipments[i].xp;
                    }
                }
                // ShowCardReward attaches the completion handler before Init starts the card.
                ShowCardReward();
                cardRewardView.Init(equipmentReward);
            }
            else if (message.lootTactics.Length > 0)
            {
                FighterRewardTacticData tacticReward = message.lootTactics[0];

                for (int i = 1; i < message.lootTactics.Length; i++)
                {
                    if (message.lootTactics[i].id == tacticReward.id)
                    {
                        tacticReward.xp = message.lootTactics[i].xp;
                    }
                }
                ShowCardReward();
                cardRewardView.Init(tacticReward);
            }
            else
            {
                GoldRewardAnimation();
            }
        }

        /// <summary>
        /// Tactics take precedence over equipment. A tactic card uses the first override tactic
        /// with the first override xp value, and an equipment card uses the first override
        /// equipment with 1; without either, only gold is shown.
        /// </summary>
        private void ShowInstantReward(SMReward smReward)
        {
            if (smReward.OverrideTactics != null)
            {
                ShowCardReward();
                cardRewardView.Init(smReward.OverrideTactics[0], smReward.OverrideTacticXp[0]);
            }
            else if (smReward.OverrideEquipments != null)
            {
                ShowCardReward();
                cardRewardView.Init(smReward.OverrideEquipments[0], 1);
            }
            else
            {
                GoldRewardAnimation();
            }
        }

        /// <summary>
        /// Detaches itself, so each card animation leads to a single gold step.
        /// </summary>
        private void OnCardRewardAnimComplete()
        {
            cardRewardView.OnComplete -= OnCardRewardAnimComplete;

            GoldRewardAnimation();
        }

        /// <summary>
        /// Attaches the completion handler first, then instantiates the crate with no parent at the
        /// world origin, with zero rotation and unit scale. It then sets the model from the
        /// reward's crate model id and a texture built from the reward and rank, plus its two
        /// primary colours at full alpha.
        /// </summary>
        private void ShowRewardCrate(FighterRewardData fighterRewardData, SMReward smReward)
        {
            capsule3d = Instantiate(capsule3dPrefab);
            capsule3d.OnComplete += OnCapsuleAnimationComplete;
            capsule3d.transform.SetParent(null);
            capsule3d.transform.position = Vector3.zero;
            capsule3d.transform.localRotation = Quaternion.Euler(Vector3.zero);
            capsule3d.transform.localScale = Vector3.one;
            capsule3d.SetCrateModel(smReward.CrateModel.Id, CrateAssetBuilder.GetCrateTexture(smReward, fighterRewardData.rank));
            capsule3d.SetColor(ColorUtils.FromArray(smReward.ColorPrimary0, 1f), ColorUtils.FromArray(smReward.ColorPrimary1, 1f));
        }

        /// <summary>
        /// Re-reads the first reward to label the crate with the reward's name locale key, then
        /// unsubscribes and moves on to the gold step.
        /// </summary>
        private void OnCapsuleAnimationComplete()
        {
            var fighterRewardData = fightResultViewData.Rewards[0];
            var smReward = StaticModelManager.GetStaticModel<SMReward>()[fighterRewardData.rewardId];

            capsuleTypeText.gameObject.SetActive(true);
            capsuleTypeText.SetLocale(smReward.Name.Id, false);
            capsule3d.OnComplete -= OnCapsuleAnimationComplete;

            GoldRewardAnimation();
        }

        /// <summary>
        /// Plays the unlock for the class id held in Global.mapLastUnlockClassId; its completion
        /// leads to the gold step.
        /// </summary>
        private void AnimatedFighterUnlock()
        {
            fighterUnlockView.OnComplete += OnFighterUnlockComplete;
            fighterUnlockView.Init(Global.mapLastUnlockClassId);
            ShowFighterUnlock();
        }

        private void OnFighterUnlockComplete()
        {
            fighterUnlockView.OnComplete -= OnFighterUnlockComplete;

            GoldRewardAnimation();
        }

        /// <summary>
        /// Works out the gold gain: the result's soft currency minus the user's current balance
        /// when that is larger, otherwise, for a hidden crate, the reward's positive override
        /// amount. For example, 1250 against a balance of 1000 shows +250. A positive amount shows
        /// the gold panel and advances after half a second; zero advances at once.
        /// </summary>
        private void GoldRewardAnimation()
        {
            int amount = 0;
            if (fightResultViewData.SoftCurrency > Global.User.SoftCurrency)
            {
                amount = fightResultViewData.SoftCurrency - Global.User.SoftCurrency;
            }
            else if (fightResultViewData.CrateIsHidden())
            {
                var smReward = StaticModelManager.GetStaticModelObject<SMReward>(fightResultViewData.Rewards[0].rewardId);

                if (smReward.OverrideSoftCurrency > 0)
                {
                    amount = smReward.OverrideSoftCurrency;
                }
            }

            if (amount > 0)
            {
                ShowGoldReward(amount);
            }
            else
            {
                NextState();
            }
        }

        /// <summary>
        /// Rank's exit handler: the panel slides out only when a reward follows.
        /// </summary>
        private void OnExitRank()
        {
            if (fightResultViewData.HasReward)
            {
                rankResultsPanel.SlideOut();
            }
        }

        /// <summary>
        /// The vignette is shown and hidden together with the OK button.
        /// </summary>
        private void HideOkButton()
        {
            okButton.gameObject.SetActive(false);
            vignette.gameObject.SetActive(false);
        }

        private void HideCapsuleTypeText()
        {
            capsuleTypeText.gameObject.SetActive(false);
        }

        private void HideFighterResults()
        {
            fighterNamesContainerView.ResetPosition();
            fighterNamesContainerView.Hide();
        }

        private void HideVictoryFireworks()
        {
            victoryFireworks.SetActive(false);
        }

        private void HideTutorialProgress()
        {
            tutorialProgressBar.gameObject.SetActive(false);
        }
        private void ShowTutorialProgress()
        {
            tutorialProgressBar.gameObject.SetActive(true);
        }

        private void HideCardReward()
        {
            cardRewardView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each caller reaches this before initialising the card, and OnCardRewardAnimComplete
        /// removes the handler again.
        /// </summary>
        private void ShowCardReward()
        {
            cardRewardView.OnComplete += OnCardRewardAnimComplete;
            cardRewardView.gameObject.SetActive(true);
        }

        private void HideGoldReward()
        {
            goldReward.SetActive(false);
        }

        /// <summary>
        /// The text is the amount with a plus sign, so 250 becomes "+250"; the timed advance handle
        /// is kept for OnOkClick.
        /// </summary>
        private void ShowGoldReward(int amount)
        {
            goldAmountText.text = "+" + amount;
            goldReward.SetActive(true);
            stageDelayCall = CoroutineManager.Instance.DelayCall(NextState, 0.5f);
        }

        private void HideFighterUnlock()
        {
            fighterUnlockView.gameObject.SetActive(false);
        }

        private void ShowFighterUnlock()
        {
            fighterUnlockView.gameObject.SetActive(true);
        }
        
        private void ShowOkButton()
        {
            okButton.gameObject.SetActive(true);
            vignette.gameObject.SetActive(true);
        }

        private void ShowVictoryFireworks()
        {
            victoryFireworks.SetActive(true);
        }

        /// <summary>
        /// Shows the winner text at zero alpha. After tweenTime seconds (1 by default) it fades the
        /// text in, optionally shows fireworks, and slides the names panel to the winner,
        /// optionally with round icons; that slide's callback advances the state.
        /// </summary>
        private void StartVictoryTween(bool showRoundIcons, bool showFireworks, float tweenTime = 1f)
        {
            winnerTextContainer.Show();
            winnerTextContainer.SetAlpha(0);

            CoroutineManager.Instance.DelayCall(
                () =>
                {
                    winnerTextContainer.FadeIn();
                    if (showFireworks)
                    {
                        ShowVictoryFireworks();
                    }
                    fighterNamesContainerView.SlideToWinner(OnVictoryTweenComplete, showRoundIcons);
                },
                tweenTime);
        }

        private void OnVictoryTweenComplete()
        {
            NextState();
        }

        private void HideRankResults()
        {
            rankResultsPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only clears the crate type label.
        /// </summary>
        private void HideReward()
        {
            capsuleTypeText.gameObject.SetActive(false);
        }

        private void HideFightResultsText()
        {
            winnerTextContainer.Hide();
        }

        /// <summary>
        /// Moves to the state named by the current state's entry, waiting for its Delay when that
        /// is positive; with no entry, as in None, it goes to None, which has no handlers. Example:
        /// in the default table, Rank's entry names Reward, so GoToState(Reward) runs OnExitRank
        /// and then OnEnterReward.
        /// </summary>
        private void NextState()
        {
            StateChange stateChange = null;

            if (activeStateMap.ContainsKey(currentState))
            {
                stateChange = activeStateMap[currentState];
            }

            if (stateChange != null)
            {
                if (stateChange.Delay > 0)
                {
                    CoroutineManager.Instance.DelayCall(() => { GoToState(stateChange.NextState); },
                        stateChange.Delay);
                }
                else
                {
                    GoToState(stateChange.NextState);
                }
            }
            else
            {
                GoToState(FightResultScreenState.None);
            }
        }

        private void ExecuteStateExit(StateChange stateAction)
        {
            if (stateAction.OnExit != null)
            {
                stateAction.OnExit();
            }
        }

        private void ExecuteStateStart(StateChange stateAction)
        {
            if (stateAction.OnEnter != null)
            {
                stateAction.OnEnter();
            }
        }

        /// <summary>
        /// currentState is updated before the handlers run, so an enter handler that calls
        /// NextState at once (as OnEnterRank does for observers) advances from the new state. The
        /// old state's exit handler always runs before the new state's enter handler.
        /// </summary>
        private void GoToState(FightResultScreenState state)
        {
            var lastState = currentState;
            currentState = state;
            if (activeStateMap.ContainsKey(lastState))
            {
                ExecuteStateExit(activeStateMap[lastState]);
            }
            if (activeStateMap.ContainsKey(currentState))
            {
                ExecuteStateStart(activeStateMap[currentState]);
            }
        }

        /// <summary>
        /// Entering Start runs OnStart, which clears exiting and hides every panel.
        /// </summary>
        private void ResetState()
        {
            GoToState(FightResultScreenState.Start);
        }

        /// <summary>
        /// Raises OnOKButton to any subscriber, then blocks further taps.
        /// </summary>
        void Exit()
        {
            if (OnOKButton != null)
            {
                OnOKButton();
            }
            exiting = true;
        }
        

        /// <summary>
        /// Any tap before Finish advances at once, without waiting for the current stage's
        /// animation or delay; that delay and the stage's completion handlers are dropped, so they
        /// do not advance again. After Exit, taps are ignored until OnStart clears exiting.
        /// </summary>
        public void OnOkClick()
        {
            if (exiting) return;
            
            switch (currentState)
            {
                case FightResultScreenState.Finish:
                    Exit();
                    break;

                default:
                    // Panels already on screen are left visible; the skip only changes which stage
                    // comes next.
                    CoroutineManager.Instance.ExternalStopCoroutine(stageDelayCall);
                    rankResultsPanel.OnComplete -= OnRankAnimationComplete;
                    tutorialProgressBar.OnComplete -= OnTutorialProgressBarComplete;
                    cardRewardView.OnComplete -= OnCardRewardAnimComplete;
                    fighterUnlockView.OnComplete -= OnFighterUnlockComplete;
                    if (capsule3d != null)
                    {
                        capsule3d.OnComplete -= OnCapsuleAnimationComplete;
                    }
                    NextState();
                    break;
            }
        }

        /// <summary>
        /// Identifies this view to the view system as the fight results screen.
        /// </summary>
        public override ViewType ViewType { get { return ViewType.FightResults;  } }

        
        /// <summary>
        /// Hides and releases the crate, clears all panels, then deactivates the object; Show only
        /// reactivates the object and restores no panel.
        /// </summary>
        public void Hide()
        {
            if (capsule3d != null)
            {
                capsule3d.Hide();
                capsule3d = null;
            }
            HideAllResults();

            this.gameObject.SetActive(false);
        }
        
        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Needs a crate created by ShowRewardCrate and not yet released by Hide.
        /// </summary>
        public void ShowCapsule()
        {
            capsule3d.Show();
        }
    }
}
