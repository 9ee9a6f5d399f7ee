/*
 * Shows the two dye slots of a fighter and a panel of available dyes, and turns taps into events
 * for a controller. Choosing a slot highlights it and every available dye; choosing an available
 * dye highlights it and both slots. Either way the blocker is shown, so a tap outside raises
 * Cancel. The controller then calls CancelSwap or UpdateDyes to reset the view. While
 * BlockInteractions is in force, slot, dye and blocker taps are ignored.
 */
using System.Collections.Generic;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class CustomiseDyeView : ViewBase
    {
        public delegate void AvailableDyeSelectEventHandler(FighterDye dye);
        public event AvailableDyeSelectEventHandler DyeSelect;

        public delegate void DyeSlotSelectEventHandler(int index);
        public event DyeSlotSelectEventHandler DyeSlotSelect;

        public delegate void CancelEventHandler();
        public event CancelEventHandler Cancel;

        [SerializeField]
        private DyeSelectButton dyeButtonA = null;

        [SerializeField]
        private DyeSelectButton dyeButtonB = null;

        [SerializeField]
        private DyeSelectPanel dyesPanel = null;

        [SerializeField]
        private GameObject blocker = null;

        bool blockInteractions = false;

        public override ViewType ViewType { get { return ViewType.CustomiseDye; } }

        /// <summary>
        /// Creates the view and makes it the active view of the container injected as UpperLayer.
        /// Build exposes the same path through IViewFactory.
        /// </summary>
        public class Factory : GameObjectFactory<CustomiseDyeView>, IViewFactory
        {
            [Inject("UpperLayer")]
            IViewContainer parent;

            public override CustomiseDyeView Create()
            {
                CustomiseDyeView view = base.Create();
                parent.SetActiveView(view);
                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }

        public override void Activate()
        {
            // Handlers are attached on Activate and removed on Deactivate, so only an active view
            // reacts to slot and panel taps.
            dyeButtonA.Select += OnDyeButtonASelect;
            dyeButtonB.Select += OnDyeButtonBSelect;
            dyesPanel.DyeSelect += OnAvailableDyeSelect;
            base.Activate();
        }

        public override void Deactivate()
        {
            dyeButtonA.Select -= OnDyeButtonASelect;
            dyeButtonB.Select -= OnDyeButtonBSelect;
            dyesPanel.DyeSelect -= OnAvailableDyeSelect;
            base.Deactivate();
        }

        /// <summary>
        /// In DyeSlotSelect, slot B is index 1 and slot A is index 0.
        /// </summary>
        private void OnDyeButtonBSelect(DyeSelectButton source)
        {
            OnDyeButtonSelect(1);
        }
        private void OnDyeButtonASelect(DyeSelectButton source)
        {
            OnDyeButtonSelect(0);
        }

        private void OnDyeButtonSelect(int index)
        {
            if(blockInteractions)
		    {
		        return;
		    }
            
            // Both highlights are removed first so that only the chosen slot ends up highlighted.
            dyeButtonA.RemoveHighlight();
            dyeButtonB.RemoveHighlight();

            if (index == 0)
            {
                dyeButtonA.AddHighlight();
            }
            if (index == 1)
            {
                dyeButtonB.AddHighlight();
            }
            
            dyesPanel.AddHighlightToAllAvailable();

            // The blocker stays up until CancelSwap or ClearDyes hides it.
            blocker.gameObject.SetActive(true);

            if (DyeSlotSelect != null)
            {
                DyeSlotSelect(index);
            }
        }

        public void Populate(List<FighterDye> dyes, FighterDye primaryDye, FighterDye secondaryDye)
        {
            UpdateDyes(primaryDye, secondaryDye);
            dyesPanel.Init(dyes);
        }

        public void UpdateDyes(FighterDye primaryDye, FighterDye secondaryDye)
        {
            // Static dye data is looked up by each dye's id, and both slot buttons are shown in
            // the Available state.
            SMDye primarySMDye = StaticModelManager.GetStaticModel<SMDye>()[primaryDye.id];
            SMDye secondarySMDye = StaticModelManager.GetStaticModel<SMDye>()[secondaryDye.id];

            dyeButtonA.Init(primaryDye, DyeSelectButton.State.Available, primarySMDye);
            dyeButtonB.Init(secondaryDye, DyeSelectButton.State.Available, secondarySMDye);
        }

        public void ClearDyes()
        {
            dyesPanel.Clear();
            blocker.gameObject.SetActive(false);
        }

        private void OnAvailableDyeSelect(DyeSelectPanel source, FighterDye dye)
        {
            if (blockInteractions)
            {
                return;
            }

            blocker.gameObject.SetActive(true);

            // Both slots are highlighted as targets for the chosen dye.
            dyesPanel.AddHighlightTo(dye);
            dyeButtonA.AddHighlight();
            dyeButtonB.AddHighlight();

            if (DyeSelect != null)
            {
                DyeSelect(dye);
            }
        }

        public void CancelSwap()
        {
            blocker.gameObject.SetActive(false);

            // Raises no event; clears every highlight that the two select handlers set.
            dyesPanel.RemoveAllHighlights();
            dyeButtonA.RemoveHighlight();
            dyeButtonB.RemoveHighlight();
        }

        public void BlockInteractions()
        {
            blockInteractions = true;
        }

        public void ReleaseInteractions()
        {
            blockInteractions = false;
        }

        /// <summary>
        /// Only raises Cancel; hiding the blocker and highlights is left to CancelSwap.
        /// </summary>
        public void OnBlockerClick()
        {
            if (blockInteractions)
            {
                return;
            }

            if (Cancel != null)
            {
                Cancel();
            }
        }
    }
}
