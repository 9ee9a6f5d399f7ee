/*
 * Holds an editable copy of the user's fighter class choice and per-class tactic slot assignments,
 * so edits can be made and compared before being committed. After injection, SyncDataToUser copies
 * the class ids, the current class index and every fighter tactic into WorkingTactic copies, then
 * takes a snapshot. HasClassIndexChanged and HasTacticsChanged compare the working state against
 * the last snapshot, or against the user's fighter once the snapshot is cleared. SwapTactics moves
 * one tactic's slot index for the current class onto another tactic.
 */
using Pellabex.Quaneno;
using Zenject;
using System.Collections.Generic;
using System.Linq;

namespace Pellabex.Quaneno
{
	public class ClassTacticsWorkingModelSnapshot
	{
		public List<WorkingTactic> WorkingTactics { get; set; }
		public bool HasClassIndexChanged { get; set; }
		public int ClassIndex { get; set; }
		public bool HasTacticsChanged { get; set; }

		public ClassTacticsWorkingModelSnapshot() { }
	}
	public class ClassTacticsWorkingModel
	{
		[Inject] User user;

		string[] classIndexToId;

		bool syncedToUser = false;

		/// <summary>
		/// Baseline for change detection; when null, the comparisons read the user's fighter
		/// directly instead.
		/// </summary>
		ClassTacticsWorkingModelSnapshot lastSnapshot;

		List<WorkingTactic> workingTactics = new List<WorkingTactic>();
		public List<WorkingTactic> WorkingTactics
		{
			get { return workingTactics; }
			set { workingTactics = value; }
		}
		public int ClassIndex { get; private set; }
		public string ClassId { get; private set; }
		public bool HasChanged { get { return HasClassIndexChanged || HasTacticsChanged; } }
		public bool HasClassIndexChanged
		{
			get
			{
				return lastSnapshot == null ? user.Fighter.ClassIndex != ClassIndex : lastSnapshot.ClassIndex != ClassIndex;
			}
		}
		[PostInject]
		public void PostConstruct()
		{
			// The forced sync must run before SetClass, because SetClass indexes classIndexToId,
			// which stays null until the sync fills it.
			SyncDataToUser(true);
			SetClass(user.Fighter.ClassIndex);
		}
		public bool HasTacticsChanged
		{
			get
			{
				if (lastSnapshot == null)
				{
					foreach (WorkingTactic workingTactic in workingTactics)
					{
						// Tactics not found on the fighter are skipped, so they never count as a
						// change.
						FighterTactic fighterTactic = user.Fighter.tactics.FirstOrDefault(t => { return t.Id == workingTactic.Id; });
						if (fighterTactic == null)
							continue;
						for (int i = 0; i < workingTactic.Indices.Length; ++i)
						{
							int oldIndex = workingTactic.Indices[i];
							int newIndex = fighterTactic.Indices[i];
							if (oldIndex != newIndex)
								return true;
						}
					}
				}
				else
				{
					foreach (WorkingTactic workingTactic in workingTactics)
					{
						//find working tactic in snapshot
						WorkingTactic matchingTactic = lastSnapshot.WorkingTactics.FirstOrDefault(t => { return t.Id == workingTactic.Id; });
						if (matchingTactic == null)
							continue;
						for (int i = 0; i < workingTactic.Indices.Length; ++i)
						{
							int oldIndex = workingTactic.Indices[i];
							int newIndex = matchingTactic.Indices[i];
							if (oldIndex != newIndex)
								return true;
						}
					}
				}

				return false;
			}
		}

		public ClassTacticsWorkingModelSnapshot Snapshot()
		{
			ClassTacticsWorkingModelSnapshot snapshot = new ClassTacticsWorkingModelSnapshot()
			{
				HasClassIndexChanged = HasClassIndexChanged,
				HasTacticsChanged = HasTacticsChanged,
				ClassIndex = ClassIndex,
				WorkingTactics = new List<WorkingTactic>(),
			};
			foreach (WorkingTactic wt in WorkingTactics)
			{
				snapshot.WorkingTactics.Add(wt.Clone());
			}
			// The flags stored above were computed against the previous baseline; once this
			// becomes the baseline, HasChanged reads false until further edits.
			lastSnapshot = snapshot;

			return snapshot;
		}

		public void ClearSnapshot()
		{
			lastSnapshot = null;
		}

		public void SyncDataToUser(bool force)
		{
			// Without force, only the first call copies from the user, and later calls keep local
			// edits.
			if (syncedToUser && !force)
				return;
			syncedToUser = true;
			classIndexToId = user.Fighter.ClassIds;
			ClassId = classIndexToId[user.Fighter.ClassIndex];

			ClassIndex = user.Fighter.ClassIndex;

			WorkingTactics.Clear();
			foreach (FighterTactic ft in user.Fighter.tactics)
			{
				WorkingTactics.Add(new WorkingTactic(ft.Id, ft.Indices, ft.Level));
			}
			Snapshot();
		}
		public void SetClass(int index)
		{
			ClassId = classIndexToId[index];
			
			ClassIndex = index;
		}
		public void SwapTactics(string toRemoveId, string toAddId)
		{
			WorkingTactic toRemove = WorkingTactics.First((WorkingTactic t) => { return t.Id == toRemoveId; });
			WorkingTactic toAdd = WorkingTactics.First((WorkingTactic t) => { return t.Id == toAddId; });

			// Example: with current class 1, toRemove.Indices [0, 2] and toAdd [-1, -1], toAdd
			// becomes [-1, 2] and toRemove [0, -1]; IsSelected treats -1 as not selected. Both ids
			// must exist, or First throws.
			toAdd.ChangeIndex(ClassIndex, toRemove.Indices[ClassIndex]);
			toRemove.ChangeIndex(ClassIndex, -1);
		}
	}

	public class WorkingTactic
	{
		public WorkingTactic(string id, int[] indices, int level)
		{
			// Indices is cloned, so edits to a working tactic never alter the array passed in,
			// such as a fighter tactic's.
			Indices = (int[])indices.Clone();
			Id = id;
			Level = level;
		}
		public int[] Indices { get; private set; }
		public string Id { get; private set; }
		public int Level { get; private set; }
		public bool IsSelected(int classIndex)
		{
			return Indices[classIndex] != -1;
		}
		public void ChangeIndex(int classIndex, int index)
		{
			Indices[classIndex] = index;
		}
		public WorkingTactic Clone()
		{
			return new WorkingTactic(string.Copy(Id), (int[])Indices.Clone(), Level);
		}
	}
}
