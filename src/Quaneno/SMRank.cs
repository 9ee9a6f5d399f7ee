/*
 * Holds one rank's static data: its rank number and reset rank, display name, points, a victory
 * soft currency amount, three icon assets, and two type strings.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMRank : IStaticModel
    {
        protected string id;
        protected int rank;
        /// <summary>
        /// resetRank is a plain int, and this class does not relate it to rank in any way.
        /// </summary>
        protected int resetRank;
        protected SMLocale name;
        protected string type;
        protected int points;
        protected int victorySoftCurrency;
        protected SMAsset iconSmall;
        protected SMAsset iconLarge;
        protected SMAsset icon3D;
        protected string rewardType;

        public string Id => id;
        public int Rank => rank;
        public int ResetRank => resetRank;
        public SMLocale Name => name;
        public string Type => type;
        public int Points => points;
        public int VictorySoftCurrency => victorySoftCurrency;
        public SMAsset IconSmall => iconSmall;
        public SMAsset IconLarge => iconLarge;
        public SMAsset Icon3D => icon3D;
        public string RewardType => rewardType;
    }
}
