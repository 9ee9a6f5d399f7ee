/*
 * Sends a snapshot's equipment, dye and emote choices to the server, then applies them to the
 * user's fighter. Each Get method returns null when its changed flag is false, so unchanged parts
 * go out as null. Execute stores the snapshot and OnComplete reads it again. OnComplete updates
 * dyes, emotes and equipment in that order, then marks the working model synced, then calls the
 * base completion.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using System.Collections.Generic;
using Zenject;

namespace Pellabex.Quaneno
{
    public class SelectCustomisationNetworkCommandHandler : NetworkCommandHandler<CustomiseWorkingModelSnapshot>
    {
        [Inject]
        private CustomiseWorkingModel customiseWorkingModel;

        [Inject]
        private User user;

        private CustomiseWorkingModelSnapshot snapshot;


        protected override ServerCommand successServerCommand
        {
            get { return ServerCommand.Ack; }
        }


        protected override ClientCommand successClientCommand
        {
            get { return ClientCommand.SelectCustomisation; }
        }


        protected override bool LockableCommand
        {
            get
            {
                return false;
            }
        }


        public override void Execute(CustomiseWorkingModelSnapshot snapshot)
        {
            this.snapshot = snapshot;

            NetworkManager.SendSelectCustomisationMessage(
                this.GetEquipmentChanges(),
                GetDyeAChanges(),
                GetDyeBChanges(),
                GetEmoteIdChanges(),
                GetEmoteIndexChanges());
        }


        private List<string> GetEquipmentChanges()
        {
            if (!this.snapshot.EquipmentChanged) return null;

            if (this.snapshot.Equipment == null) return null;

            var equipmentIds = new List<string>();
            foreach (var keyValuePair in this.snapshot.Equipment)
            {
                // Only the dictionary's values are sent, and null or empty slots are skipped.
                if (string.IsNullOrEmpty(keyValuePair.Value))
                    continue;

                equipmentIds.Add(keyValuePair.Value);
            }
            return equipmentIds;
        }


        /// <summary>
        /// DyeA and DyeB share the single DyesChanged flag, so both are sent or neither is.
        /// </summary>
        private string GetDyeAChanges()
        {
            if (!this.snapshot.DyesChanged) return null;
            
            return this.snapshot.DyeA != null ? this.snapshot.DyeA.id : null;
        }


        private string GetDyeBChanges()
        {
            if (!this.snapshot.DyesChanged) return null;
            
            return this.snapshot.DyeB != null ? this.snapshot.DyeB.id : null;
        }


        /// <summary>
        /// The id and index lists use the same filter over the same dictionary, so they line up
        /// pair by pair. For example, {a:0, b:-1, c:2} gives ids [a,c] and indexes [0,2].
        /// </summary>
        private List<string> GetEmoteIdChanges()
        {
            if (!this.snapshot.EmotesChanged) return null;

            var changes = new List<string>();
            foreach (var keyValuePair in this.snapshot.Emotes)
            {
                if (keyValuePair.Value > -1)
                {
                    changes.Add(keyValuePair.Key);
                }
            }
            // An empty result is sent as null rather than as an empty list.
            return changes.Count > 0 ? changes : null;
        }


        private List<int> GetEmoteIndexChanges()
        {
            if (!this.snapshot.EmotesChanged) return null;

            var changes = new List<int>();
            foreach (var keyValuePair in this.snapshot.Emotes)
            {
                if (keyValuePair.Value > -1)
                {
                    changes.Add(keyValuePair.Value);
                }
            }
            return changes.Count > 0 ? changes : null;
        } 


        protected override void OnComplete(ServerCommand command, object data)
        {
            this.UpdateDyes();
            this.UpdateEmotes();
            this.UpdateEquipment();
            // Runs only after all three local updates have been applied.
            this.customiseWorkingModel.Synced();

            base.OnComplete(command, data);
        }


        private void UpdateEquipment()
        {
            if (!snapshot.EquipmentChanged) return;

            var userEquipmentItems = user.Fighter.EquipmentItems;
            foreach (var userEquipmentItem in userEquipmentItems)
            {
                // An item is selected for the current class if its id is among the snapshot's
                // values. Every other item of the fighter is deselected.
                if (this.snapshot.Equipment.ContainsValue(userEquipmentItem.Id))
                {
                    userEquipmentItem.Select(user.Fighter.ClassIndex);
                }
                else
                {
                    userEquipmentItem.Deselect(user.Fighter.ClassIndex);
                }
            }
        }


        private void UpdateEmotes()
        {
            if (!this.snapshot.EmotesChanged) return;

            var playerEmotes = user.Fighter.Emotes;
            var snapshotEmotes = this.snapshot.Emotes;
            foreach (var emote in playerEmotes)
            {
                // Only emotes that appear in the snapshot change, and -1 values are copied too,
                // even though the sent lists leave them out.
                if(snapshotEmotes.ContainsKey(emote.id))
                    emote.index = snapshotEmotes[emote.id];
            }
        }


        private void UpdateDyes()
        {
            if (!this.snapshot.DyesChanged) return;

            user.Fighter.DyeA = snapshot.DyeA;
            user.Fighter.DyeB = snapshot.DyeB;
            // Called after both dyes are assigned.
            user.Fighter.UpdateClassDyes();
        }
    }
}
