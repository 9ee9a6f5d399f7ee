/*
 * Holds one map node's static settings: cost, fighter class, round count, reward, unlock
 * requirements, cooldown, arena, five string fields and its loot table. The fields are protected
 * and each is read through a get-only property, so outside code can read the values but only this
 * class or a subclass can assign them.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMMapNode : IStaticModel
    {
        protected string id;
        protected int index;
        protected string type;
        protected SMLocale name;
        protected SMLocale description;
        protected int softCurrencyCost;
        protected SMFighterClass fighterClass;
        protected int roundCount;
        protected SMReward reward;
        protected SMFighterClass fighterClassUnlock;
        protected int requiredRank;
        protected int requiredLevel;
        protected int coolDownTime;
        protected SMArena arena;
        protected string preDLS;
        protected string tutorialDLS;
        protected string tutorialMenuDLS;
        protected string postDLS;
        protected string failureDLS;
        /// <summary>
        /// Array properties return the stored array itself, not a copy, so writing an element
        /// through Loots or LootRandomBiases changes the node for every holder of it.
        /// </summary>
        protected SMMapNodeLoot[] loots;
        /// <summary>
        /// Nothing in this class checks that this array has the same length as loots.
        /// </summary>
        protected float[] lootRandomBiases;

        public string Id => id;
        public int Index => index;
        public string Type => type;
        public SMLocale Name => name;
        public SMLocale Description => description;
        public int SoftCurrencyCost => softCurrencyCost;
        public SMFighterClass FighterClass => fighterClass;
        public int RoundCount => roundCount;
        public SMReward Reward => reward;
        public SMFighterClass FighterClassUnlock => fighterClassUnlock;
        public int RequiredRank => requiredRank;
        public int RequiredLevel => requiredLevel;
        public int CoolDownTime => coolDownTime;
        public SMArena Arena => arena;
        public string PreDLS => preDLS;
        public string TutorialDLS => tutorialDLS;
        public string TutorialMenuDLS => tutorialMenuDLS;
        public string PostDLS => postDLS;
        public string FailureDLS => failureDLS;
        public SMMapNodeLoot[] Loots => loots;
        public float[] LootRandomBiases => lootRandomBiases;
    }
}
