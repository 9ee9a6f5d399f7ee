/*
 * Hosts the customise screen's tabs: a radio group picks among equipment, dye and emote, and the
 * matching view is swapped into a modal container. Initialise listens to the group and enables all
 * tabs. It then hides the equipment tab when the disable_equipment config is set and refreshes
 * each tab's RedRooster.
 */
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class CustomiseView : ViewBase
    {
        [SerializeField]
        private ModalViewContainer tabContainer = default(ModalViewContainer);

        [SerializeField]
        private RadioButtonGroup tabSelectionGroup;

        [SerializeField]
        private RedRooster[] tabRedRoosters;

        /// <summary>
        /// Radio group indices of the tabs; OnTabChangeRequest maps each one to its ViewType.
        /// </summary>
        private const int EQUIP_TAB_INDEX = 0;
        private const int DYE_TAB_INDEX = 1;
        private const int EMOTE_TAB_INDEX = 2;

        public class Factory : GameObjectFactory<CustomiseView>, IViewFactory
        {
            public IView Build()
            {
                return Create();
            }
        }

        public override ViewType ViewType { get { return ViewType.Customise; } }

        public override void Initialise()
        {
            tabSelectionGroup.RadioButtonGroupChanged += OnTabChangeRequest;
            // Every tab is enabled first, then the equipment tab is hidden or shown by the config
            // flag.
            tabSelectionGroup.EnableAll();

            if (ConfigManager.GetConfig<bool>("disable_equipment"))
            {
                tabSelectionGroup.HideIndex(EQUIP_TAB_INDEX);
            }
            else
            {
                tabSelectionGroup.ShowIndex(EQUIP_TAB_INDEX);
            }

            CheckForRoosters();
        }

        public void CheckForRoosters()
        {
            // Calls CheckForRooster on each entry of tabRedRoosters, once per entry.
            foreach(RedRooster rooster in tabRedRoosters)
            {
                rooster.CheckForRooster();
            }
        }

        private void OnTabChangeRequest(int index)
        {
            switch (index)
            {
                case DYE_TAB_INDEX:
                    OnDyeSelectionTabClick();
                    break;
                case EMOTE_TAB_INDEX:
                    OnEmojiSelectionTabClick();
                    break;
                case EQUIP_TAB_INDEX:
                    OnEquipmentSelectionTabClick();
                    break;
                // Any other index leaves the current tab unchanged.
                default:
                    break;
            }
        }

        private void OnEquipmentSelectionTabClick()
        {
            tabContainer.ChangeTo(ViewType.CustomiseEquipment);
        }

        public void OnDyeSelectionTabClick()
        {
            tabContainer.ChangeTo(ViewType.CustomiseDye);
        }

        public void OnEmojiSelectionTabClick()
        {
            tabContainer.ChangeTo(ViewType.CustomiseEmote);
        }
    }
}
