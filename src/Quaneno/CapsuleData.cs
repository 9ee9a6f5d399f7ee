/*
 * Wraps a reward record and its reward settings as one capsule value. Status properties pass
 * straight through to the reward record, while the unlock duration and the instant-open price
 * combine fields from both objects.
 */
using System;
using Pellabex.Quaneno.Net;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class CapsuleData {
        public CapsuleData(FighterRewardData fighterRewardData, SMReward smReward, Action<CapsuleData> onClose = null)
        {
            RewardData = fighterRewardData;
            SmReward = smReward;
            OnClose = onClose;
        }

        public FighterRewardData RewardData { get; private set; }

        public SMReward SmReward { get; private set; }

        public Action<CapsuleData> OnClose { get; private set; }

        public TimeSpan UnlockingDuration
        {
            get { return TimeSpan.FromSeconds(SmReward.UnlockTime) + RewardData.CapsuleTimeOffset; }
        }

        /// <summary>
        /// The price scales with the seconds left while unlocking, and otherwise with the full
        /// duration. It is floored and never below 1: 90 seconds at factor 0.5 gives 45, while 1
        /// second at 0.5 floors to 0 and is raised to 1.
        /// </summary>
        public int OpenNowCost
        {
            get
            {
                return RewardData.IsUnlocking
                    ? Math.Max(Mathf.FloorToInt((float) RewardData.UnlockingTimeRemaining.TotalSeconds * SmReward.OpenHardCurrencyFactor), 1)
                    : Math.Max(Mathf.FloorToInt((float) UnlockingDuration.TotalSeconds * SmReward.OpenHardCurrencyFactor), 1);
            }
        }

        public int Id
        {
            get { return RewardData.id; }
        }

        public bool IsLocked
        {
            get { return RewardData.IsLocked; }
        }

        public bool IsUnlocking
        {
            get { return RewardData.IsUnlocking; }
        }

        public TimeSpan UnlockingTimeRemaining
        {
            get { return RewardData.UnlockingTimeRemaining; }
        }

        public bool IsUnlocked
        {
            get { return RewardData.IsUnlocked; }
        }
    }
}
