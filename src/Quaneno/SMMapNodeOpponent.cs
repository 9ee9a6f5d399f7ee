/*
 * Holds an opponent's static definition: name, class, level, rank and health, equipment and dyes,
 * portrait and texture assets, a tactic deck, and the block and reaction numbers. Each field is
 * exposed through a get-only property.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMMapNodeOpponent : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMFighterClass fighterClass;
        protected int level;
        protected int rank;
        protected int health;
        /// <summary>
        /// Equipment, Dyes and Deck return the stored arrays themselves, so changes to their
        /// elements are seen by every holder of this opponent.
        /// </summary>
        protected SMEquipment[] equipment;
        protected SMDye[] dyes;
        /// <summary>
        /// disableDyes and dyes are stored independently, and this class enforces no relation
        /// between them.
        /// </summary>
        protected bool disableDyes;
        protected SMAsset portraitAsset;
        protected SMAsset albedoTexture;
        protected SMTactic[] deck;
        protected int tacticDelay;
        protected bool block;
        protected int minBlockFrames;
        /// <summary>
        /// blockChance is stored as given with no range check, so its scale is whatever the data
        /// supplies.
        /// </summary>
        protected float blockChance;
        protected int projectileBlockDistance;
        protected int threatBlockDistance;
        protected int reactionTime;

        public string Id => id;
        public SMLocale Name => name;
        public SMFighterClass FighterClass => fighterClass;
        public int Level => level;
        public int Rank => rank;
        public int Health => health;
        public SMEquipment[] Equipment => equipment;
        public SMDye[] Dyes => dyes;
        public bool DisableDyes => disableDyes;
        public SMAsset PortraitAsset => portraitAsset;
        public SMAsset AlbedoTexture => albedoTexture;
        public SMTactic[] Deck => deck;
        public int TacticDelay => tacticDelay;
        public bool Block => block;
        public int MinBlockFrames => minBlockFrames;
        public float BlockChance => blockChance;
        public int ProjectileBlockDistance => projectileBlockDistance;
        public int ThreatBlockDistance => threatBlockDistance;
        public int ReactionTime => reactionTime;
    }
}
