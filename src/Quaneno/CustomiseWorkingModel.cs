/*
 * Keeps editable copies of a fighter's dyes, emote slot assignments and equipment choices for the
 * class being customised, with a dirty flag per category. Each category is loaded lazily from the
 * user by its own sync method. A synced flag guards each load, and SetClass clears those flags, so
 * changing class makes the next sync reload. Edit methods change the local copies and set the
 * matching dirty flag; Synced clears all three dirty flags, and Snapshot returns copies of the
 * current state.
 */
using System.Collections.Generic;
using Pellabex.Quaneno;
using Zenject;

namespace Pellabex.Quaneno
{
	public class CustomiseWorkingModelSnapshot
	{
		public CustomiseWorkingModelSnapshot() { }

		public FighterDye DyeA { get; set; }
		public FighterDye DyeB { get; set; }
		public Dictionary<string, int> Emotes { get; set; }
		public Dictionary<int, string> Equipment { get; set; }

		public bool DyesChanged { get; set; }
		public bool EmotesChanged { get; set; }
		public bool EquipmentChanged { get; set; }

	}

	public class CustomiseWorkingModel
	{
		[Inject] User user;

		public FighterDye DyeA { get; private set; }
		public FighterDye DyeB { get; private set; }

		public bool DyesChanged { get; private set; }
		public bool EmotesChanged { get; private set; }
		public bool EquipmentChanged { get; private set; }

		public bool HasChanged
		{
			get { return DyesChanged || EmotesChanged || EquipmentChanged; }
		}

		bool emotesSyncedToUser = false;
		bool equipmentSyncedToUser = false;
		bool dyesSyncedToUser = false;

		/// <summary>
		/// Decides which class's equipment SyncEquipmentToClass loads.
		/// </summary>
		public int ClassIndex { get; set; }

		Dictionary<string, int> emotes = new Dictionary<string, int>();
		Dictionary<int, string> equipment = new Dictionary<int, string>();

		[PostInject]
		public void PostConstruct()
		{
			SetClass(user.Fighter.ClassIndex);
		}

		public CustomiseWorkingModelSnapshot Snapshot()
		{
			// The dictionaries are copied, so later edits do not reach the snapshot, but the dye
			// objects are shared references.
			CustomiseWorkingModelSnapshot snapshot = new CustomiseWorkingModelSnapshot()
			{
				DyeA = DyeA,
				DyeB = DyeB,
				DyesChanged = DyesChanged,

				Emotes = new Dictionary<string, int>(emotes),
				EmotesChanged = EmotesChanged,

				Equipment = new Dictionary<int, string>(equipment),
				EquipmentChanged = EquipmentChanged,
			};

			return snapshot;
		}

		public void SyncDyesToUser(FighterDye dyeA, FighterDye dyeB)
		{
			if (dyesSyncedToUser) return;
			dyesSyncedToUser = true;

			DyeA = dyeA;
			DyeB = dyeB;
		}

		public void UpdateDyeA(FighterDye dyeToChange)
		{
			DyeA = dyeToChange;
			DyesChanged = true;

		}

		public void UpdateDyeB(FighterDye dyeToChange)
		{
			DyeB = dyeToChange;
			DyesChanged = true;

		}

		void AddEmote(string fighterEmoteId, int fighterEmoteIndex)
		{
			emotes.Add(fighterEmoteId, fighterEmoteIndex);
		}

		public void SwapEmotes(string itemToSwapId, int itemToReplaceSlotIndex, string itemToReplaceId)
		{
			// Puts the swapped emote in the slot and marks the emote that held it with -1. A null
			// or unknown replaced id is ignored, and an unknown swapped id is added as a new
			// entry.
			emotes[itemToSwapId] = itemToReplaceSlotIndex;

			if (itemToReplaceId != null && emotes.ContainsKey(itemToReplaceId))
			{
				emotes[itemToReplaceId] = -1;
			}

			EmotesChanged = true;
		}

		void AddEquipment(int type, string id)
		{
			equipment.Add(type, id);
		}

		void ResetEquipment()
		{
			equipment.Clear();
		}

		void ResetEmotes()
		{
			emotes.Clear();
		}

		public void SwapEquipment(int equipmentType, string id)
		{

			// The indexer adds or overwrites, so each equipment type holds at most one item id.
			equipment[equipmentType] = id;
			EquipmentChanged = true;
		}

		public void DeselectEquipmentType(int selectedEquipmentType)
		{
			// Stores null rather than removing the key, so afterwards IsEquipmentSelected matches
			// only a null id for this type.
			equipment[selectedEquipmentType] = null;
			EquipmentChanged = true;
		}

		public void Synced()
		{
			DyesChanged = false;
			EmotesChanged = false;
			EquipmentChanged = false;
		}

		public bool IsEquipmentSelected(int equipmentType, string id)
		{
			return equipment.ContainsKey(equipmentType) && equipment[equipmentType] == id;
		}

		public void SyncEmotes(bool force = false)
		{
			// Without force, emotes load only once per class selection, so unsaved swaps survive
			// repeated calls.
			if (emotesSyncedToUser && !force) return;

			ResetEmotes();

			List<FighterEmote> emotes = user.Fighter.Emotes;
			for (int i = 0; i < emotes.Count; i++)
			{
				FighterEmote emote = emotes[i];
				AddEmote(emote.id, emote.index);
			}

			emotesSyncedToUser = true;
		}

		public void SyncEquipmentToClass()
		{
			// Unlike SyncEquipmentToUser, this has no force option and filters by ClassIndex, the
			// class being edited, rather than the user's active class.
			if (equipmentSyncedToUser)
				return;

			ResetEquipment();

			UserFighter fighter = user.Fighter;

			List<FighterEquipmentItem> items = fighter.EquipmentItems;
			foreach (FighterEquipmentItem equipment in items)
			{
				if (equipment.IsSelected(ClassIndex))
					AddEquipment(equipment.EquipmentType, equipment.Id);
			}

			equipmentSyncedToUser = true;
		}

		public void SyncEquipmentToUser(bool force)
		{
			if (equipmentSyncedToUser && !force)
				return;

			ResetEquipment();

			UserFighter fighter = user.Fighter;

			List<FighterEquipmentItem> items = fighter.EquipmentItems;
			foreach (FighterEquipmentItem equipment in items)
			{
				if (equipment.IsSelected(user.Fighter.ClassIndex))
					AddEquipment(equipment.EquipmentType, equipment.Id);
			}

			equipmentSyncedToUser = true;
		}

		public void SetClass(int index)
		{
			// Clearing these flags makes the next sync of each category reload from the user for
			// the new class.
			equipmentSyncedToUser = false;
			emotesSyncedToUser = false;

			dyesSyncedToUser = false;

			ClassIndex = index;
		}
	}
}
