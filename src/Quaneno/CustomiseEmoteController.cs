/*
 * Lets the player move emotes between the full emote list and numbered fight-set slots. Activate
 * wires the view's selection and cancel events, builds the fight set, syncs the working model's
 * emotes, fills the lists and clears any pending pick; Deactivate removes the same handlers. A
 * swap is built across clicks: a list emote (slot index -1) becomes itemToSwap, and a fight-set
 * slot supplies itemToReplace and its index. DoSwap commits to customiseWorkingModel and the view
 * once both exist, and every commit, cancel or repeated pick ends in Reset, which clears all four
 * selection fields.
 */
namespace Pellabex.Quaneno
{
    using System.Collections.Generic;
    using System.Linq;
    using Net;
    using UI;
    using UnityEngine;
    using Zenject;
    using Signals;

    public class CustomiseEmoteController : ControllerBase<CustomiseEmoteView>
    {
        [Inject]
        private User user;

        [Inject]
        private Dictionary<string, SMEmote> smEmotes;
        [Inject]
        private CustomiseWorkingModel customiseWorkingModel;

        /// <summary>
        /// The list emote to bring in and the fight-set occupant it displaces; itemToReplace stays
        /// null when the chosen slot is empty.
        /// </summary>
        private CustomiseEmoteData itemToSwap;
        private CustomiseEmoteData itemToReplace;

        /// <summary>
        /// -1 means no slot chosen; DoSwap waits until itemToReplaceSlotIndex is set.
        /// </summary>
        private int itemToReplaceSlotIndex = -1;
        private int itemToSwapSlotIndex = -1;

        public override void Activate(object passthroughData, bool force)
        {
            view.ItemToSwapSelected += OnItemToSwapSelected;
            view.ItemToReplaceSelected += OnItemToReplaceSelected;
            view.Cancel += OnCancel;

            view.PopulateFightSet();
            UpdateWorkingEmotes();
            Populate();
            Reset();
        }
        
        public override void Deactivate(bool force)
        {
            view.ItemToSwapSelected -= OnItemToSwapSelected;
            view.ItemToReplaceSelected -= OnItemToReplaceSelected;
            view.Cancel -= OnCancel;
        }

        private void OnItemToReplaceSelected(CustomiseEmoteView source, CustomiseEmoteData item, int slotIndex)
        {
            if (slotIndex == -1)                // if selecting something in the list
            {
                if (item == itemToSwap)         // selecting the same item, so deselect
                {
                    Reset();
                    view.CancelSwap();
                }
                else
                {
                    itemToSwap = item;          // selecting a new item to swap into the list
                    itemToSwapSlotIndex = slotIndex;
                }
                return;
            }
            // If no list emote is chosen yet, DoSwap returns early and the slot stays remembered,
            // so a later pick through OnItemToSwapSelected completes the swap.
            itemToReplace = item;               // selecting a new item to swap into the list
            itemToReplaceSlotIndex = slotIndex;
            DoSwap();
        }

        private void OnItemToSwapSelected(CustomiseEmoteView source, CustomiseEmoteData item, int slotIndex)
        {
            if (slotIndex > -1)                 // if selecting something in the fightset
            {
                Reset();
                view.CancelSwap();
                return;
            }
            if (item == itemToSwap)         // selecting the same item, so deselect
            {
                Reset();
                view.CancelSwap();
                return;
            }
            itemToSwap = item;                  // selecting a new item to swap out of the fightset
            itemToSwapSlotIndex = slotIndex;
            DoSwap();
        }

        private void OnCancel()
        {
            Reset();
        }

        private void DoSwap()
        {
            // Both halves are needed. For example, list emote A then slot 2 holding B gives
            // SwapEmotes(A.Id, 2, B.Id), and an empty slot 2 passes null instead of B.Id.
            if (itemToSwap == null || itemToReplaceSlotIndex == -1) return;

            customiseWorkingModel.SwapEmotes(itemToSwap.Id, itemToReplaceSlotIndex, itemToReplace == null? null : itemToReplace.Id);
            view.SwapEmote(itemToSwap, itemToReplace, itemToSwapSlotIndex, itemToReplaceSlotIndex);

            // Clearing here means the next click starts a new swap rather than reusing these
            // picks.
            Reset();
        }

        private void Reset()
        {
            view.CancelSwap();
            itemToSwap = null;

            itemToReplace = null;
            itemToReplaceSlotIndex = -1;
            itemToSwapSlotIndex = -1;

        }

        private void Populate()
        {
            view.Clear();
            List<FighterEmote> fighterEmotes = user.Fighter.Emotes;
            foreach (SMEmote smEmote in smEmotes.Values)
            {
                // Image and description may be null on the catalogue emote, so their ids fall back
                // to null.
                CustomiseEmoteData item = new CustomiseEmoteData(smEmote.Id, smEmote.Image != null ? smEmote.Image.Id : null, smEmote.Name.Id, smEmote.Description != null? smEmote.Description.Id : null);

                // Each catalogue emote lands in one group: owned and slotted (placed at its slot
                // and also listed as used), owned but unslotted (available), or not owned
                // (locked).
                FighterEmote fighterEmote = fighterEmotes.FirstOrDefault(fe => fe.id == smEmote.Id);
                if (fighterEmote != null)
                {
                    if (fighterEmote.index > -1)        // go through and add emotes owned and in the fightset first to give a proper preview of the fightset to player
                    {
                        view.AddSelectedEmoteAt(fighterEmote.index, item);
                        view.AddUsedAvailableEmote(item);
                    }
                    else
                    {
                        view.AddAvailableEmote(item);
                    }
                }
                else
                {
                    view.AddLockedEmote(item);
                }
            }
        }

        private void UpdateWorkingEmotes()
        {
            customiseWorkingModel.SyncEmotes(false);
        }
        
    }
}
