/*
 * Runs the emote customisation screen: a fixed row of SIZE slot tiles taken from emoteList and a
 * list of tiles created per emote, all wired to OnItemSelect. A first tap enters Selecting, shows
 * the blocker, highlights the tapped tile and every slot, and raises ItemToSwapSelected; a tap on
 * a fight-set tile then raises ItemToReplaceSelected, while a tap on another list tile restarts
 * the selection. SwapEmote and CancelSwap redraw the tiles and return to Deselected.
 * PopulateFightSet has to run before AddSelectedEmoteAt, SwapEmote or any selection.
 */
using System.Collections.Generic;
using Pellabex.Extensions;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class CustomiseEmoteView : ViewBase
    {
        public delegate void ReplaceItemEventHandler(CustomiseEmoteView source, CustomiseEmoteData item, int slotIndex);

        public delegate void CancelEventHandler();

        private enum State
        {
            Deselected,
            Selecting
        }

        private const int SIZE = 4;

        [SerializeField]
        private RectTransform availableEmotesContainer;

        [SerializeField]
        private Transform selectedEmotesContainer;

        [SerializeField]
        private GameObject blocker;

        [SerializeField]
        private CustomiseEmoteItem customEmoteItemPrefab;

        [SerializeField]
        private List<CustomiseEmoteItem> emoteList;

        /// <summary>
        /// Slot tiles indexed by slot number; null until PopulateFightSet runs.
        /// </summary>
        private CustomiseEmoteItem[] selectedEmotesSlots;
        private State currentState;

        /// <summary>
        /// List tiles created by the Add...Emote methods, searched by Id in SwapEmote and emptied
        /// by Clear.
        /// </summary>
        private readonly List<CustomiseEmoteItem> availableItems = new List<CustomiseEmoteItem>();

        public override ViewType ViewType
        {
            get { return ViewType.CustomiseEmote; }
        }

        public event ReplaceItemEventHandler ItemToSwapSelected;
        public event ReplaceItemEventHandler ItemToReplaceSelected;
        public event CancelEventHandler Cancel;

        public override void Activate()
        {
            base.Activate();

            ChangeToDeselectedState();
            // Resets the list container's offset so the list reopens at the same place each time.
            availableEmotesContainer.anchoredPosition = Vector2.zero;
        }

        public void PopulateFightSet()
        {
            selectedEmotesSlots = new CustomiseEmoteItem[SIZE];

            // emoteList may hold at most SIZE tiles or the array write throws; each call adds
            // another OnItemSelect subscription to every slot tile.
            for (int i = 0; i < emoteList.Count; i++)
            {
                selectedEmotesSlots[i] = AddEmoteToSet(emoteList[i], i);
            }
        }

        public CustomiseEmoteItem AddEmoteToSet(CustomiseEmoteItem emoteButton, int index)
        {
            emoteButton.SetAsSlot(index);
            emoteButton.AddToFightSet();
            emoteButton.Select += OnItemSelect;

            return emoteButton;
        }
        public void Clear()
        {
            // Slot tiles are left untouched; only the list tiles are removed and forgotten.
            availableEmotesContainer.RemoveAllChildren();
            availableItems.Clear();
            blocker.SetActive(false);

            ChangeToDeselectedState();
        }

        public void AddSelectedEmoteAt(int index, CustomiseEmoteData customiseEmoteData)
        {
            // Slots are always shown as Available, so they stay tappable.
            selectedEmotesSlots[index].Populate(customiseEmoteData, CustomiseEmoteItem.State.Available);
        }

        public void AddAvailableEmote(CustomiseEmoteData customiseEmoteData)
        {
            CustomiseEmoteItem emoteButton = CreateCustomiseEmoteItem(availableEmotesContainer);
            emoteButton.Select += OnItemSelect;
            emoteButton.Populate(customiseEmoteData, CustomiseEmoteItem.State.Available);

            // Tracking the tile here is what lets SwapEmote find it by Id and RemoveAllHighlights
            // clear it.
            availableItems.Add(emoteButton);
        }

        public void AddUsedAvailableEmote(CustomiseEmoteData customiseEmoteData)
        {
            CustomiseEmoteItem emoteButton = CreateCustomiseEmoteItem(availableEmotesContainer);
            emoteButton.Select += OnItemSelect;
            emoteButton.Populate(customiseEmoteData, CustomiseEmoteItem.State.InUse);

            availableItems.Add(emoteButton);
        }

        public void AddLockedEmote(CustomiseEmoteData customiseEmoteData)
        {
            CustomiseEmoteItem emoteButton = CreateCustomiseEmoteItem(availableEmotesContainer);
            emoteButton.Select += OnItemSelect;
            emoteButton.Populate(customiseEmoteData, CustomiseEmoteItem.State.Locked);

            availableItems.Add(emoteButton);
        }

        private CustomiseEmoteItem CreateCustomiseEmoteItem(Transform parent)
        {
            CustomiseEmoteItem emoteButton = Instantiate<CustomiseEmoteItem>(customEmoteItemPrefab);
            // SetParent keeps the world transform by default, so scale and local position are
            // reset to sit the tile at the container's origin at unit size.
            emoteButton.transform.SetParent(parent);
            emoteButton.transform.localScale = Vector3.one;
            emoteButton.transform.localPosition = Vector3.zero;
            
            return emoteButton;
        }

        public void CancelSwap()
        {
            ChangeToDeselectedState();
        }

        public void SwapEmote(CustomiseEmoteData itemToSwap, CustomiseEmoteData itemToReplace, int itemToSwapSlotIndex, int itemToReplaceSlotIndex)
        {
            CustomiseEmoteItem swapItem = null;
            CustomiseEmoteItem replaceItem = null;
            CustomiseEmoteItem slotItem = null;

            // Picks the slot being replaced; an index outside 0 to SIZE-1 leaves slotItem null.
            for (int i = 0; i < SIZE; i++)
            {
                CustomiseEmoteItem item = selectedEmotesSlots[i];

                if (i == itemToReplaceSlotIndex)
                {
                    slotItem = item;
                    break;
                }
            }

            // A slot index above -1 means the tapped tile was itself a slot; otherwise it came
            // from the list, and both the tapped emote and the emote leaving the slot are found
            // there by Id.
            if (itemToSwapSlotIndex > -1)
            {
                for (int i = 0; i < SIZE; i++)
                {
                    CustomiseEmoteItem item = selectedEmotesSlots[i];

                    if (i == itemToSwapSlotIndex)
                    {
                        swapItem = item;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < availableItems.Count; i++)
                {
                    CustomiseEmoteItem item = availableItems[i];

                    if (item.CustomiseEmoteData != null && item.CustomiseEmoteData.Id == itemToSwap.Id)
                    {
                        swapItem = item;
                        break;
                    }
                }

                // replaceItem stays null when the slot was empty, that is when itemToReplace is
                // null.
                for (int i = 0; i < availableItems.Count; i++)
                {
                    CustomiseEmoteItem item = availableItems[i];

                    if (item.CustomiseEmoteData != null && itemToReplace != null && item.CustomiseEmoteData.Id == itemToReplace.Id)
                    {
                        replaceItem = item;
                        break;
                    }
                }
            }

            // Example: list tile B tapped, then slot 2 holding A; swapItem is list tile B,
            // replaceItem is list tile A, slotItem is slot 2, so B's list tile gets the tick, slot
            // 2 shows B, and A's list tile becomes available again.
            if (swapItem != null)
            {
                swapItem.SetAsInUse();
            }


            if (slotItem != null)
            {
                // null check
                if (itemToSwap != null)
                {
                    slotItem.Populate(itemToSwap, CustomiseEmoteItem.State.Available);
                }
                else
                {
                    // A null itemToSwap empties only the slot's data.
                    slotItem.Clear();
                }
            }
            
            if (replaceItem != null)
            {
                replaceItem.SetAsAvailable();
            }

            // Both the swap tile and the slot tile are dereferenced here, so the indices and Ids
            // passed in must resolve to existing tiles.
            swapItem.RemoveFromFightSet();
            slotItem.AddToFightSet();

            ChangeToDeselectedState();
        }

        private void OnItemSelect(CustomiseEmoteItem source)
        {
            // Only Available tiles raise Select, so in-use and locked list tiles never reach here.
            if (currentState == State.Deselected)
            {
                ChangeToSelectingState(source);
            }
            else if (currentState == State.Selecting)
            {
                if (source.IsInFightSet)
                {
                    // The state stays Selecting here; the blocker and highlights remain until
                    // SwapEmote, CancelSwap, Clear or Activate resets them.
                    ChangeToSelectedState(source);
                }
                else
                {
                    // Resetting first clears the old tile's highlight before the new tile is
                    // highlighted.
                    ChangeToDeselectedState();
                    ChangeToSelectingState(source);
                }
            }
        }

        private void ChangeToSelectedState(CustomiseEmoteItem source)
        {
            if (ItemToReplaceSelected != null)
            {
                ItemToReplaceSelected(this, source.CustomiseEmoteData, source.SlotIndex);
            }
        }

        private void ChangeToDeselectedState()
        {
            blocker.SetActive(false);
            currentState = State.Deselected;

            RemoveAllHighlights();
        }

        private void RemoveAllHighlights()
        {
            // The null check lets this run from Activate or Clear before PopulateFightSet; once
            // populated, every slot entry must be non-null.
            if (selectedEmotesSlots != null)
            {
                for (int i = 0; i < SIZE; i++)
                {
                    selectedEmotesSlots[i].RemoveHighlight();
                }
            }

            for (int i = 0; i < availableItems.Count; i++)
            {
                availableItems[i].RemoveHighlight();
            }
        }

        private void ChangeToSelectingState(CustomiseEmoteItem source)
        {
            blocker.SetActive(true);
            currentState = State.Selecting;

            source.AddHighlight();

            // Every slot lights up as a possible target, including the source when it is a slot.
            for (int i = 0; i < SIZE; i++)
            {
                CustomiseEmoteItem item = selectedEmotesSlots[i];

                if (item != null)
                {
                    item.AddHighlight();
                }
            }

            if (ItemToSwapSelected != null)
            {
                ItemToSwapSelected(this, source.CustomiseEmoteData, source.SlotIndex);
            }
        }

        public void OnBlockerClick()
        {
            // Only raises Cancel; leaving Selecting happens when CancelSwap is then called.
            if (Cancel != null)
            {
                Cancel();
            }
        }

        public class Factory : GameObjectFactory<CustomiseEmoteView>, IViewFactory
        {
            [Inject(Id = "UpperLayer")]
            private IViewContainer parent;
            
            /// <summary>
            /// Places each new view into the container injected under the "UpperLayer" id before
            /// returning it.
            /// </summary>
            public override CustomiseEmoteView Create()
            {
                CustomiseEmoteView view = base.Create();
                parent.SetActiveView(view);
                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }
    }

    /// <summary>
    /// Mutable record for one emote; Id is what SwapEmote matches list tiles by, and an empty
    /// ImageAsset makes a tile show the description instead of a picture.
    /// </summary>
    public class CustomiseEmoteData
    {
        public CustomiseEmoteData(string id, string imageAsset, string localeId, string descriptionLocaleId)
        {
            Id = id;
            ImageAsset = imageAsset;
            LocaleId = localeId;
            DescriptionLocaleId = descriptionLocaleId;
        }

        public string Id {get; set;}
        public string ImageAsset {get; set;}
        public string LocaleId {get; set;}
        public string DescriptionLocaleId { get; set; }
    }
}
