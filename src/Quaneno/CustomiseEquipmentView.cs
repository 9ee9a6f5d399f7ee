/*
 * Builds and drives the equipment customisation screen: a row of equipment-type tabs plus a
 * scrollable list of equipment item views created at runtime. The caller fills the list with
 * AddBlankItem and AddItem, and reflects state back with SelectItem, SelectType and
 * SetEquippedItem. User clicks on tabs and items are turned into the view's own events, so the
 * screen itself changes no equipment data. Clicking an item that isn't acquired never raises
 * EquipmentSelected; it shows either a transient rank-requirement message or the item's info
 * instead.
 */
using Pellabex.Extensions;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class CustomiseEquipmentView : ViewBase
    {
        /// <summary>
        /// Indexed directly by equipment type in SetEquippedItem, so element i must be the tab
        /// whose EquipmentType is i.
        /// </summary>
        [SerializeField]
        private CustomiseEquipmentType[] customiseEquipmentTypes;
        [SerializeField]
        private CustomiseEquipmentItem customiseEquipmentItemPrefab;
        [SerializeField]
        private CustomiseBlankEquipmentItem customiseBlankEquipmentItem;
        [SerializeField]
        private RectTransform equipmentItemContainer;
        [SerializeField]
        private GameObject vanishingTextPrefab;

        /// <summary>
        /// Holds the single rank-requirement message currently shown, so a new one can replace it
        /// rather than stack.
        /// </summary>
        private VanishingTextView lockedTextView;

        public class Factory : GameObjectFactory<CustomiseEquipmentView>, IViewFactory
        {
            [Inject("UpperLayer")]
            private IViewContainer parent;

            /// <summary>
            /// Creates the view through the base factory, then makes it the active view of the
            /// container injected as "UpperLayer".
            /// </summary>
            public override CustomiseEquipmentView Create()
            {
                var customiseEquipmentView = base.Create();
                parent.SetActiveView(customiseEquipmentView);
                return customiseEquipmentView;
            }

            public IView Build()
            {
                return Create();
            }
        }

        /// <summary>
        /// Raised only for acquired items; a null argument is never passed here, because
        /// deselection has its own event.
        /// </summary>
        public delegate void EquipmentSelectedEventHandler(FighterEquipmentItem fighterEquipmentItem);
        public event EquipmentSelectedEventHandler EquipmentSelected;

        public delegate void EquipmentTypeSelectedEventHandler(int fighterEquipmentType);
        public event EquipmentTypeSelectedEventHandler EquipmentTypeSelected;

        public delegate void EquipmentDeselectedEventHandler();
        public event EquipmentDeselectedEventHandler EquipmentDeselected;

        public delegate void EquipmentUpgradedEventHandler(CustomiseEquipmentItem equipmentItemView);
        public event EquipmentUpgradedEventHandler EquipmentUpgraded;

        public delegate void InfoSelectedEventHandler(CustomiseEquipmentItem equipmentItemView);
        public event InfoSelectedEventHandler InfoSelected;

        public override ViewType ViewType
        {
            get { return ViewType.CustomiseEquipment; }
        }

        /// <summary>
        /// Tab subscriptions are made here and removed in OnDestroy, so each tab calls back only
        /// while this view lives.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            foreach (var customiseEquipmentType in customiseEquipmentTypes)
            {
                customiseEquipmentType.Selected += CustomiseEquipmentTypeSelected;
            }
        }

        public void CheckForRoosters()
        {
            foreach (var customiseEquipmentType in customiseEquipmentTypes)
            {
                customiseEquipmentType.CheckForRooster();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            foreach (var customiseEquipmentType in customiseEquipmentTypes)
            {
                customiseEquipmentType.Selected -= CustomiseEquipmentTypeSelected;
            }
        }

        public void AddItem(FighterEquipmentItem fighterEquipmentItem, bool selected)
        {
            var customiseEquipmentItem = Instantiate(customiseEquipmentItemPrefab);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the container.
            customiseEquipmentItem.transform.SetParent(equipmentItemContainer, false);

            customiseEquipmentItem.Initialise(fighterEquipmentItem, selected);

            customiseEquipmentItem.Selected += OnItemSelected;
            customiseEquipmentItem.InfoSelected += OnInfoSelected;

            // Only acquired items are wired for upgrades, so upgrade clicks on other items never
            // reach EquipmentUpgraded.
            if (fighterEquipmentItem.Acquired)
            {
                customiseEquipmentItem.UpgradeEquipment += OnEquipmentUpgrade;
            }
        }

        public void AddBlankItem(bool selected)
        {
            var customiseBlankEquipmentItem = Instantiate(this.customiseBlankEquipmentItem);
            customiseBlankEquipmentItem.transform.SetParent(equipmentItemContainer, false);
            // Moving the blank entry to the front keeps it first, whether it is added before or
            // after the real items.
            customiseBlankEquipmentItem.transform.SetAsFirstSibling();

            customiseBlankEquipmentItem.Initialise(selected);

            customiseBlankEquipmentItem.Selected += OnBlankItemSelected;
        }

        private void OnBlankItemSelected(CustomiseBlankEquipmentItem source)
        {
            if (EquipmentDeselected != null)
            {
                EquipmentDeselected();
            }
        }

        private void OnItemSelected(CustomiseEquipmentItem source)
        {
            var fighterEquipmentItem = source.FighterEquipmentItem;

            // For an item not yet acquired, the user's rank is compared with the item's
            // UnlockRank: with rank 5 and UnlockRank 3 the rank text is shown, with rank 3 and
            // UnlockRank 3 the info event is raised instead.
            if (!fighterEquipmentItem.Acquired)
            {
                if (Global.User.Fighter.Rank > fighterEquipmentItem.SmEquipment.UnlockRank)
                {
                    ShowUnlockText(fighterEquipmentItem);
                }
                else
                {
                    OnInfoSelected(source);
                }
            }
            else
            {
                if (EquipmentSelected != null)
                {
                    EquipmentSelected(fighterEquipmentItem);
                }
            }
        }

        public void ShowUnlockText(FighterEquipmentItem equipmentItem)
        {
            // Destroying the previous message first leaves at most one on screen when items are
            // clicked quickly.
            if (lockedTextView != null)
            {
                Destroy(lockedTextView.gameObject);
            }

            // Needs a scene object named "PopupLayer"; the message is parented there, outside this
            // view's hierarchy.
            lockedTextView = GameObjectUtils.InstantiatePrefab<VanishingTextView>(vanishingTextPrefab, "tactic_locked_text", GameObject.Find("PopupLayer").transform);

            // Finds the rank record whose Rank property equals the item's UnlockRank, so its
            // localised name can fill the label.
            SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", equipmentItem.SmEquipment.UnlockRank);

            lockedTextView.Init("reach_rank_label", LocalisationManager.GetLocale(smRank.Name.Id));
            lockedTextView.frameFadeDelay = 20;
            lockedTextView.fadeFactor = 0.8f;
        }

        private void OnEquipmentUpgrade(CustomiseEquipmentItem source)
        {
            if (EquipmentUpgraded != null)
            {
                EquipmentUpgraded(source);
            }
        }

        private void OnInfoSelected(CustomiseEquipmentItem source)
        {
            if (InfoSelected != null)
            {
                InfoSelected(source);
            }
        }

        private void CustomiseEquipmentTypeSelected(CustomiseEquipmentType source)
        {
            if (EquipmentTypeSelected != null)
            {
                EquipmentTypeSelected(source.EquipmentType);
            }
        }

        public void SnapLeft()
        {
            // Only x is reset to 0; the vertical position of the list stays as it was.
            equipmentItemContainer.anchoredPosition = new Vector2(0, equipmentItemContainer.anchoredPosition.y);
        }

        public void SelectItem(FighterEquipmentItem fighterEquipmentItem)
        {
            // Select/deselect the correct items
            foreach (RectTransform child in equipmentItemContainer)
            {
                var equipmentItemView = child.GetComponent<CustomiseEquipmentItem>();
                if (equipmentItemView != null)
                {
                    if (equipmentItemView.FighterEquipmentItem == fighterEquipmentItem)
                    {
                        equipmentItemView.Select();
                    }
                    else
                    {
                        equipmentItemView.Deselect();
                    }
                }

                var blankItemView = child.GetComponent<CustomiseBlankEquipmentItem>();
                if (blankItemView != null)
                {
                    if (fighterEquipmentItem == null)
                    {
                        blankItemView.Select();
                    }
                    else
                    {
                        blankItemView.Deselect();
                    }

                }
            }
        }

        public void SelectType(int equipmentType)
        {
            // Exactly the tabs whose type matches are selected; an unknown type leaves every tab
            // deselected.
            foreach (var customiseEquipmentType in customiseEquipmentTypes)
            {
                if (customiseEquipmentType.EquipmentType == equipmentType)
                {
                    customiseEquipmentType.Select();
                }
                else
                {
                    customiseEquipmentType.Deselect();
                }
            }
        }

        public void SetEquippedItem(FighterEquipmentItem itemEquipped)
        {
            // Shows the equipped item's icon on the tab at index EquipmentType; a type outside the
            // array throws.
            customiseEquipmentTypes[itemEquipped.EquipmentType].SetImage(itemEquipped.IconId);
        }

        /// <summary>
        /// Resets the tab for the given type to the fixed "equipment_icon_none" icon, used when
        /// that slot has nothing equipped.
        /// </summary>
        public void SetEquippedItem(int type)
        {
            customiseEquipmentTypes[type].SetImage("equipment_icon_none");
        }

        public void Clear()
        {
            // Removes the blank entry as well as the items, so a rebuild needs AddBlankItem again.
            equipmentItemContainer.RemoveAllChildren();
        }

        public void OnEquipmentInfoClick(RectTransform source)
        {
            // Opens the equipment info popup anchored to the clicked element and placed to its
            // left.
            ViewUtils.ShowInfoPopup(source, "equipment_info_box", PopupOrientation.Left, false);
        }
    }
}
