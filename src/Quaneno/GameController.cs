/*
 * Abstract base for the game side of a fight, turning player input into tactic requests that
 * subclasses queue and hand out through GetUpdates. Initialize must run before any input method,
 * because it stores the FightController they all read and sets InGame and the tournament flag.
 * Subclasses decide how requests, round results and per-frame updates are handled. They call
 * LaunchFightStartRequestedEvent to tell listeners that a fight should begin.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Pellabex.Audio;

namespace Pellabex.Quaneno
{
    public abstract class GameController
    {
        public delegate void FightStartRequestedEventHandler();
        public event FightStartRequestedEventHandler OnFightStartRequested;

        protected FightController fightController;

        public bool IsTournamentFight { get; private set; }

        public FightResultData Result { get; protected set; }

        public bool InGame { get; protected set; }

        public bool ExitEnabled { get; protected set; }

        protected void LaunchFightStartRequestedEvent()
        {
            if (OnFightStartRequested != null)
            {
                OnFightStartRequested();
            }
        }

        public abstract void AddRequest(string tacticId);

        public abstract List<FightUpdateMessage> GetUpdates();

        public abstract void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType);

        /// <summary>
        /// Result is cleared so that a value from a previous fight is not read before the new fight
        /// sets it.
        /// </summary>
        public virtual void Initialize(FightController fightController)
        {
            Result = null;

            this.fightController = fightController;

            InGame = true;

            IsTournamentFight = fightController.IsTournamentFight;
        }

        public bool TacticReady(string tacticId)
        {
            return fightController.UserFighter.IsTacticReady(tacticId);
        }

        public void StartBlocking()
        {
            // A block start is queued only when the user's fighter can block, while a block stop
            // is always queued.
            if (fightController.UserFighter.CanBlock())
            {
                AddRequest("block_start");
                AudioManager.TriggerAudioEvent("fightBlockStart", fightController.UserFighter.Class);
            }
        }

        public void StopBlocking()
        {
            AddRequest("block_stop");
            AudioManager.TriggerAudioEvent("fightBlockEnd", fightController.UserFighter.Class);
        }

        public void Jump()
        {
            // Jumping goes straight to the fight controller instead of through the request queue.
            fightController.Jump();
        }

        public void SwipeRight()
        {
            // Swipes are ignored in scroller mode.
            if (!fightController.fight.scrollerMode)
            {
                AddRequest("swipe_right");
            }
        }

        public void SwipeLeft()
        {
            if (!fightController.fight.scrollerMode)
            {
                AddRequest("swipe_left");
            }
        }

        public abstract void Update();

        public abstract void PostUpdate(bool predictive);

        public abstract void FinalizeAll();

        public abstract void AddEmote(string emoteId);
    }
}
