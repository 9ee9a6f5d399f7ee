/*
 * Describes one stage of a map node: a reference to its SMMapNode, its index, health recovery, and
 * opponents with their loot chances, start positions and start moves.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMMapNodeStage : IStaticModel
    {
        protected string id;
        /// <summary>
        /// The stage points to its node, but SMMapNode has no field leading back to its stages.
        /// </summary>
        protected SMMapNode mapNode;
        protected int index;
        protected int healthRecovery;
        protected SMMapNodeOpponent[] opponents;
        protected float[] opponentLootChances;
        protected float[] opponentStartPosition;
        protected string[] opponentStartMove;

        public string Id => id;
        public SMMapNode MapNode => mapNode;
        public int Index => index;
        public int HealthRecovery => healthRecovery;
        public SMMapNodeOpponent[] Opponents => opponents;
        public float[] OpponentLootChances => opponentLootChances;
        public float[] OpponentStartPosition => opponentStartPosition;
        public string[] OpponentStartMove => opponentStartMove;
    }
}
