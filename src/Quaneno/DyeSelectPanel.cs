/*
 * Fills a container with one button per dye in the static dye model, marking dyes the fighter owns
 * as Available and the rest as Locked. It relays button selections through DyeSelect, and the
 * highlight methods walk the same button list. Init only appends to dyeButtons and the container,
 * so Clear must run before a second Init.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Extensions;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class DyeSelectPanel : MonoBehaviour
    {
        public delegate void DyeSelectEventHandler(DyeSelectPanel source, FighterDye dye);
        public event DyeSelectEventHandler DyeSelect;
        
        public DyeSelectButton dyeSelectButtonPrefab;
        public RectTransform dyeSelectButtonContainer;
        
        /// <summary>
        /// Holds every button made by Init and AddEmptyAvailableSlot. Clear unsubscribes them and
        /// empties both this list and the container.
        /// </summary>
        List<DyeSelectButton> dyeButtons = new List<DyeSelectButton>();
        
        private void OnSelect(DyeSelectButton source)
        {
            if (DyeSelect != null)
            {
                // Forwards the selected button's dye. Only Available buttons are subscribed, so
                // locked ones never reach this.
                DyeSelect(this, source.Dye);
            }
        }
        
        public void Init(List<FighterDye> fighterDyes)
        {
            int buttonsAdded = 0;
            // Button order follows the static model's Values, not the fighter's list. Owned dyes
            // are matched to model entries by id.
            foreach (var smDye in StaticModelManager.GetStaticModel<SMDye>().Values)
            {
                FighterDye fighterDye = fighterDyes.FirstOrDefault(fd => fd.id == smDye.Id);
                if (fighterDye != null)
                {
                    // Owned dyes get the Available state with both the fighter's record and the
                    // model entry, and are wired to OnSelect.
                    DyeSelectButton btn = Instantiate(dyeSelectButtonPrefab);
                    btn.Init(fighterDye, DyeSelectButton.State.Available, smDye);
                    btn.Select += OnSelect;
                    btn.transform.SetParent(dyeSelectButtonContainer, false);
                    dyeButtons.Add(btn);
                }
                else
                {
                    // Dyes the fighter lacks are shown locked and get no Select handler.
                    DyeSelectButton btn = Instantiate(dyeSelectButtonPrefab);
                    btn.Init(smDye, DyeSelectButton.State.Locked);
                    btn.transform.SetParent(dyeSelectButtonContainer, false);
                    dyeButtons.Add(btn);
                }
            }
            
            for (int i = 0; i < buttonsAdded; i++)
            {
                AddEmptyAvailableSlot();
            }
            
            // Moves the filled container back to its anchor origin.
            dyeSelectButtonContainer.anchoredPosition = Vector2.zero;
        }

        private void AddEmptyAvailableSlot()
        {
            DyeSelectButton tmpButton = Instantiate(dyeSelectButtonPrefab);
            tmpButton.transform.SetParent(dyeSelectButtonContainer, false);
            dyeButtons.Add(tmpButton);
        }
        
        public void Clear()
        {
            foreach(DyeSelectButton btn in dyeButtons)
            {
                // Unsubscribing before dropping the references keeps removed buttons from calling
                // OnSelect.
                btn.Select -= OnSelect;
            }
            dyeButtons.Clear();
            
            dyeSelectButtonContainer.RemoveAllChildren();
        }
        
        public void RemoveAllHighlights()
        {
            foreach(DyeSelectButton btn in dyeButtons)
            {
                btn.RemoveHighlight();
            }
        }

        public void AddHighlightTo(FighterDye dye)
        {
            foreach(DyeSelectButton btn in dyeButtons)
            {
                // The matching button is highlighted and every other button is cleared in the same
                // pass, so the previous highlight goes away.
                if (btn.Dye == dye)
                {
                    btn.AddHighlight();
                }
                else
                {
                    btn.RemoveHighlight();
                }
            }
        }

        public void AddHighlightToAllAvailable()
        {
            foreach (DyeSelectButton btn in dyeButtons)
            {
                // Highlights Available buttons and leaves the others unchanged.
                if (btn.CurrentState == DyeSelectButton.State.Available)
                {
                    btn.AddHighlight();
                }                
            }
        }
    }
}
