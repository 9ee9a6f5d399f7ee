/*
 * Runs a single-player map fight against an AI opponent and turns its outcome into a result
 * screen. Initialize finds the stage for the current map node and uses its first opponent's
 * settings to build a TrainingAI for the second team's fighter. It then starts the fight and
 * listens for server messages. Player tactics are queued while fighting and drained by GetUpdates,
 * and round results build up until the last round decides the fight. A win asks the server to
 * complete the node, and the result is built when the server replies; a loss builds the result at
 * once. FinalizeAll removes the server message handler.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.Audio;

namespace Pellabex.Quaneno
{
    public class MapOneVsOneGameController : GameController
    {
        private List<FightUpdateMessage> updates;

        private TrainingAI sparring;

        private int[] roundResults;

        private FightResult result;

        SMMapNode mapNode;
        SMMapNodeOpponent opponent;
        SMMapNodeStage stage;
        Fighter sparringFighter;

        /// <summary>
        /// Exit stays disabled until a maintenance message enables it.
        /// </summary>
        public MapOneVsOneGameController()
        {
            updates = new List<FightUpdateMessage>();

            ExitEnabled = false;
        }

        public override void AddRequest(string tacticId)
        {
            // Requests made outside the Fighting state are dropped, not held for later.
            if (fightController.fight.State == FightState.Fighting)
            {
                var update = new FightUpdateMessage();
                update.data = new FightUserTacticData[1];
                update.data[0] = new FightUserTacticData();
                update.data[0].id = Global.User.Id;
                update.data[0].tactics = new string[1];
                update.data[0].tactics[0] = tacticId;

                updates.Add(update);
            }
        }

        public override void Initialize(FightController fightController)
        {
            base.Initialize(fightController);

            mapNode = fightController.GetMapNode();

            stage = StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMMapNodeStage", "MapNode", mapNode) as SMMapNodeStage;
            opponent = StaticModelManager.GetStaticModelObject<SMMapNodeOpponent>(stage.Opponents[0].Id);

            sparringFighter = fightController.fight.Teams[1].Fighters[0];

            sparring = new TrainingAI(
                sparringFighter,
                opponent.Block,
                opponent.MinBlockFrames,
                opponent.BlockChance,
                opponent.ProjectileBlockDistance,
                opponent.ThreatBlockDistance,
                opponent.ReactionTime,
                opponent.TacticDelay);
            // The AI's chosen tactics are added directly to the sparring fighter, at that
            // fighter's level for the tactic, without passing through the request queue.
            sparring.OnTriggerTactic += Sparring_OnTriggerTactic;

            result = new FightResult();

            LaunchFightStartRequestedEvent();

            // This subscribes to a static event, so FinalizeAll must run to detach this controller
            // after the fight.
            NetworkManager.OnGameClientMessage += NetworkManager_OnGameClientMessage;
        }

        private void Sparring_OnTriggerTactic(TrainingAI source, string tacticId)
        {
            sparringFighter.AddTactic(tacticId, sparringFighter.GetLevelForTactic(tacticId));
        }

        private void NetworkManager_OnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.CompleteMapNode:

                    CompleteMapNodeMessage message = data as CompleteMapNodeMessage;

                    // This is the reply to the completion request sent on a win. It stores the
                    // returned node index and currency. It keeps the returned fighter only when
                    // the server sent one and this node unlocks a class; otherwise the stored
                    // fighter is cleared.
                    Global.mapNodeIndex = message.mapNodeIndex;
                    Global.User.SetSoftCurrency(message.softCurrency);

                    if (message.user.fighter != null && fightController.GetMapNode().FighterClassUnlock != null)
                    {
                        Global.mapLastResultUserFighter = new UserFighter();
                        Global.mapLastResultUserFighter.Init(message.user.fighter, message.user.name);

                        // Mark new locked fighter as available
                        Global.mapLastUnlockClassId = fightController.GetMapNode().FighterClassUnlock.Id;
                    }
                    else
                    {
                        Global.mapLastResultUserFighter = null;
                    }

                    // Winner index 0 is the user, so this path always records a win with the
                    // server's reward.
                    SetFightResult(message.reward, 0);

                    break;


                case ServerCommand.Maintenance:
                    ExitEnabled = true;
                    fightController.ExitFight();
                    break;


            }
        }

        private void SetFightResult(FighterRewardData reward, int winnerIndex)
        {
            Fighter fighter1 = fightController.fight.Teams[1].Fighters[0];            

            BasicFighterData basicFighterData = new BasicFighterData();
            // The opponent's result entry uses id -1, takes the opponent's portrait asset id as
            // its class id, and uses the opponent's rank and localized name.
            basicFighterData.id = -1;
            basicFighterData.classId = opponent.PortraitAsset.Id;
            basicFighterData.rank = opponent.Rank;


            Result = new FightResultData();
            Result.fighter = Global.User.Fighter;
            Result.PlayerIndex = 0;
            Result.WinnerIndex = winnerIndex;
            Result.Result = result;
            Result.resultScreenType = ResultScreenType.MapVS;
            // On a loss the single reward entry is null.
            Result.Rewards = new FighterRewardData[1] { reward };

            Result.UserFighters = new UserFighter[2];
            Result.UserFighters[0] = Global.User.Fighter;
            Result.UserFighters[1] = new UserFighter();
            Result.UserFighters[1].Init(basicFighterData, LocalisationManager.GetLocale(opponent.Name.Id));

            // Puts the user's class back if the map fight switched it, won or lost.
            if (Global.User.Fighter.ClassIndex != Global.mapOldClassIndex)
            {
                Global.User.Fighter.SetClass(Global.mapOldClassIndex);
            }
        }

        public override List<FightUpdateMessage> GetUpdates()
        {
            // The queue is copied and then cleared, so each request is handed out once. An empty
            // queue yields a one-element list holding null rather than an empty list.
            List<FightUpdateMessage> list = new List<FightUpdateMessage>();

            list.AddRange(updates);

            updates.Clear();

            if (list.Count == 0)
                list.Add(null);

            return list;
        }

        public override void AddEmote(string emoteId)
        {
            fightController.ShowEmote(Global.User.Id, emoteId);
        }

        public override void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType)
        {
            FightRoundResultType roundResultType = FightRoundResultType.Draw;

            // Any winner index other than 0 or 1, such as -1, counts as a draw.
            if (winnerIndex == 0)
            {
                roundResultType = FightRoundResultType.Wins0;
            }
            else if (winnerIndex == 1)
            {
                roundResultType = FightRoundResultType.Wins1;
            }
            else
            {
                roundResultType = FightRoundResultType.Draw;
            }

            result.AddRoundResult(new FightRoundResult(round, roundResultType, resultIconViewType, remainingTime));

            if (lastRound)
            {
                ProcessFightResult(result);
            }
        }

        private void ProcessFightResult(FightResult result)
        {
            int fighter1Wins = 0;
            int fighter2Wins = 0;

            // Draws count for neither side, so the user must win strictly more rounds. A win, a
            // draw and a loss give 1 to 1, which is treated as a loss and calls SetFightResult
            // with winner 1.
            for (int i = 0; i < result.RoundResults.Count; i++)
            {
                switch (result.RoundResults[i].ResultType)
                {
                    case FightRoundResultType.Wins0:
                        fighter1Wins++;
                        break;

                    case FightRoundResultType.Wins1:
                        fighter2Wins++;
                        break;
                }
            }

            if (fighter1Wins > fighter2Wins)
            {
                Global.mapLastNodeSuccessful = true;
                // Result stays unset here until the server's CompleteMapNode reply reaches the
                // message handler.
                NetworkManager.SendCompleteMapNode(Global.mapLastNodeIndex);
            }
            else
            {
                SetFightResult(null, 1);
            }
        }

        public override void Update()
        {
            // The AI pauses outside the Fighting state and during cutscenes.
            if (fightController.fight.State == FightState.Fighting && !fightController.fight.CutsceneActive)
            {
                sparring.Update();
            }
        }

        public override void PostUpdate(bool predictive)
        {
        }

        public override void FinalizeAll()
        {
            NetworkManager.OnGameClientMessage -= NetworkManager_OnGameClientMessage;
        }
    }
}
