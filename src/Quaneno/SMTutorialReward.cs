/*
 * Links an SMReward to an index, giving a numbered reward entry with get-only access.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMTutorialReward : IStaticModel
    {
        protected string id;
        protected int index;
        protected SMReward reward;

        public string Id => id;
        public int Index => index;
        public SMReward Reward => reward;
    }
}
