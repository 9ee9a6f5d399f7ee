/*
 * Requests a tactic upgrade. When OnComplete runs, it raises the tactic's level locally and
 * applies the soft currency and fighter level from the reply. It then passes a TacticUpgradeData
 * holding before and after values to the base completion.
 */
using Pellabex.Audio;
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Pellabex.Quaneno
{
    public class UpgradeTacticNetworkCommandHandler : NetworkCommandHandler<string>
    {
        [Inject]
        private Dictionary<string, SMTactic> smTactics;

        [Inject]
        private Dictionary<string, SMTacticRarity> smTacticRarities;

        [Inject]
        private User user;

        [Inject]
        private RefreshCurrencySignal.Trigger refreshCurrencyTrigger;

        private string tacticId;


        protected override ServerCommand successServerCommand
        {
            get { return ServerCommand.UpgradeTactic; }
        }


        protected override ClientCommand successClientCommand
        {
            get { return ClientCommand.UpgradeTactic; }
        }


        public override void Execute(string tacticId)
        {
            this.tacticId = tacticId;

            // The sound plays when the request is sent, before any reply arrives.
            AudioManager.TriggerAudioEvent("uiTacticUpgrade", string.Empty);
            
            NetworkManager.SendUpgradeTacticMessage(tacticId);
        }


        protected override void OnComplete(ServerCommand command, object data)
        {
            var upgradeTacticMessage = data as UpgradeTacticMessage;
            // First throws InvalidOperationException if the fighter has no tactic with the stored
            // id.
            var tactic = user.Fighter.tactics.First(t => t.Id == tacticId);
            
            var upgradeData = new TacticUpgradeData();
            upgradeData.tacticId = this.tacticId;
            // The previous values are captured before any local change is made.
            upgradeData.previousFighterLevel = user.Fighter.Level;
            upgradeData.previousFighterXp = user.Fighter.Xp;
            
            upgradeData.previousTacticLevel = tactic.Level;
            // The tactic level is raised locally rather than read from the reply.
            tactic.IncrementLevel();
            
            user.SetSoftCurrency(upgradeTacticMessage.softCurrency);
            // The fighter level from the reply is also written to Global.AILevel.
            Global.AILevel = upgradeTacticMessage.fighterLevel;
            
            RoosterManager.RemoveUpgradeRooster(RoosterMenuType.MovesMenuUpgrade, tactic.Id);
            tactic.ProcessUpgradeRooster(true);
            
            upgradeData.newTacticLevel = tactic.Level;
            upgradeData.newFighterLevel = upgradeTacticMessage.fighterLevel;
            upgradeData.newFighterXp = upgradeTacticMessage.fighterXp;

            //fire refresh
            refreshCurrencyTrigger.Fire("gold");
            
            // The base completion receives upgradeData instead of the raw server message.
            base.OnComplete(command, upgradeData);
        }
    }
}
