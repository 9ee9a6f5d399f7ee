/*
 * Sends the fighter's chosen class and changed tactic slot assignments to the server, then applies
 * them to the user's fighter. Execute stores the snapshot, builds a grouped list of tactic
 * changes, logs it when present, and sends it together with the class index. OnComplete reads that
 * same stored snapshot, so Execute must have run first. GetTacticChanges compares each working
 * tactic's Indices with the user's stored tactic and returns null when nothing differs.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenject;

namespace Pellabex.Quaneno
{
    public class SelectClassTacticsNetworkCommandHandler : NetworkCommandHandler<ClassTacticsWorkingModelSnapshot>
    {
        [Inject]
        private User user;

        private ClassTacticsWorkingModelSnapshot snapshot;


        protected override ServerCommand successServerCommand
        {
            get { return ServerCommand.Ack; }
        }


        protected override ClientCommand successClientCommand
        {
            get { return ClientCommand.SelectClassTactics; }
        }
        
        
        protected override bool LockableCommand {
            get {
                return false;
            }
        }


        public override void Execute(ClassTacticsWorkingModelSnapshot snapshot)
        {
            // Stored so that OnComplete can apply the same values later.
            this.snapshot = snapshot;

            var tacticChanges = this.GetTacticChanges();
            if (tacticChanges != null)
            {
                var s = new StringBuilder();
                s.Append(">> Execute Snapshot " + this.GetHashCode() + ":: ");
                foreach (var tacticChange in tacticChanges)
                {
                    s.Append(string.Format("FIGHTER: {0} ", tacticChange["index"]));

                    var ids = tacticChange["ids"] as List<string>;
                    var indexes = tacticChange["indexes"] as List<int>;

                    // The ids and indexes lists are filled in pairs, so they always have the same
                    // count.
                    for (var i = 0; i < ids.Count; i++)
                    {
                        s.Append(string.Format("{0}:{1}, ", ids[i], indexes[i]));
                    }
                }
                UnityEngine.Debug.Log(s.ToString());
            }

            NetworkManager.SendSelectClassTacticsMessage(
                this.GetClassIndexChanges(), 
                tacticChanges);
        }


        private int GetClassIndexChanges()
        {
            return this.snapshot.ClassIndex;
        }


        private List<Dictionary<string, object>> GetTacticChanges()
        {
            if (!this.snapshot.HasTacticsChanged) return null;

            var tacticIndexChanges = new List<int>();
            foreach (var workingTactic in this.snapshot.WorkingTactics)
            {
                // First throws InvalidOperationException if the user's fighter has no tactic with
                // this id. The stored Indices must be at least as long as the working ones.
                var userTactic = user.Fighter.tactics.First(t => t.Id == workingTactic.Id);

                for (var i = 0; i < workingTactic.Indices.Length; i++)
                {
                    var index = workingTactic.Indices[i];
                    var userIndex = userTactic.Indices[i];
                    // Records each position once if any tactic's value there differs. For example,
                    // working [2,-1,0] against stored [2,1,0] records position 1.
                    if (index == userIndex || tacticIndexChanges.Contains(i)) continue;

                    tacticIndexChanges.Add(i);
                }
            }
            if (tacticIndexChanges.Count == 0)
                return null;

            var tacticChanges = new List<Dictionary<string, object>>();
            foreach (var workingTactic in this.snapshot.WorkingTactics)
            {
                for (var i = 0; i < tacticIndexChanges.Count; i++)
                {
                    var classIndex = tacticIndexChanges[i];
                    var tacticIndex = workingTactic.Indices[classIndex];

                    // Values of -1 or lower are not listed. For example, if at position 1 tactic A
                    // has -1 and tactic B has 3, the entry is {index:1, ids:[B], indexes:[3]}.
                    if (tacticIndex <= -1) continue;

                    // Looking up by position merges all tactics that share a position into one
                    // entry.
                    var tacticChange = tacticChanges.FirstOrDefault(l => (int) l["index"] == classIndex);
                    if (tacticChange == null)
                    {
                        tacticChange = new Dictionary<string, object>()
                        {
                            {"index", classIndex},
                            {"ids", new List<string>()},
                            {"indexes", new List<int>()},
                        };
                        tacticChanges.Add(tacticChange);
                    }

                    (tacticChange["ids"] as List<string>).Add(workingTactic.Id);
                    (tacticChange["indexes"] as List<int>).Add(tacticIndex);
                }
            }
            // Null is returned when every changed position held only values of -1 or lower.
            if (tacticChanges.Count == 0)
                return null;

            return tacticChanges;
        }


        protected override void OnComplete(ServerCommand command, object data)
        {
            // The class is set even when no tactics changed.
            user.Fighter.SetClass(snapshot.ClassIndex);

            for (var i = 0; i < snapshot.WorkingTactics.Count; i++)
            {
                var workingTactic = snapshot.WorkingTactics[i];
                var tactic = user.Fighter.tactics.FirstOrDefault(t => t.Id == workingTactic.Id);
                if (tactic != null)
                {
                    // Cloned so that later edits to the snapshot's arrays do not change the user's
                    // tactics.
                    tactic.Indices = (int[]) workingTactic.Indices.Clone();
                }
            }

            // The snapshot is cleared before the base completion runs.
            snapshot = null;

            base.OnComplete(command, data);
        }
    }
}
