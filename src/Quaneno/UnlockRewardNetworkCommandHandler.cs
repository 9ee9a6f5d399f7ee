/*
 * Sends an unlock request for a reward id. When OnComplete runs, it marks the matching user reward
 * as unlocking and sets its end date from the server's reply.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using System.Linq;
using Pellabex.Audio;
using Zenject;

namespace Pellabex.Quaneno
{
    public class UnlockRewardNetworkCommandHandler : NetworkCommandHandler<int>
    {
        private int rewardId;

        [Inject]
        private User user;


        protected override ServerCommand successServerCommand
        {
            get { return ServerCommand.UnlockReward; }
        }


        protected override ClientCommand successClientCommand
        {
            get { return ClientCommand.UnlockReward; }
        }


        public override void Execute(int rewardId)
        {
            this.rewardId = rewardId;

            NetworkManager.SendUnlockRewardMessage(rewardId);
        }


        protected override void OnComplete(ServerCommand command, object data)
        {
            var unlockRewardMessage = data as UnlockRewardMessage;
            
            // Rewards is searched before FreeRewards. If neither holds the id, userReward stays
            // null and the next assignment throws.
            var userReward = user.Rewards.ToList().Find(r => r.id == rewardId);
            if (userReward == null)
                userReward = user.FreeRewards.ToList().Find(r => r.id == rewardId);
            
            userReward.unlockEndDate = unlockRewardMessage.unlockEndDate;
            userReward.unlocking = true;
            
            base.OnComplete(command, data);
        }
    }
}
