/*
 * Drives the equipment customisation screen, one equipment type at a time. Activate finds the
 * scene's MenuFighterView for previews, subscribes to view events and to the equip, upgrade and
 * rooster signals (the first two reuse the view handlers), syncs the working model to the class
 * and builds the list; Deactivate unsubscribes the same set. Populate merges owned items with
 * unacquired catalogue placeholders, sorts them, and fills the view by one of two paths chosen by
 * whether shared blank items are owned. Equipping writes to customiseWorkingModel and updates the
 * preview; upgrading checks soft currency, may confirm a first prestige, rebuilds the list and
 * sends a network message.
 */
namespace Pellabex.Quaneno
{
	using System.Collections.Generic;
	using System.Linq;
	using Pellabex.Assets;
	using Pellabex.Quaneno.Net;
	using Pellabex.Signals;
	using Pellabex.UI;
	using Zenject;
    using UnityEngine;

	public class CustomiseEquipmentController : ControllerBase<CustomiseEquipmentView>
	{
	    [Inject]
	    private User user;
		[Inject]
		private CustomiseWorkingModel customiseWorkingModel;
		[Inject]
		private ClassTacticsWorkingModel classTacticsWorkingModel;
		[Inject]
		private Dictionary<string, SMEquipment> smEquipments;
		[Inject]
		private ViewLauncher viewLauncher;
		[Inject]
		private ChangeViewCommand changeViewCommand;
		[Inject]
		private PopupFactory popupFactory;

		[Inject]
		private EquipItemSignal equipItemSignal;
		[Inject]
		private UpgradeEquipmentSignal upgradeEquipmentSignal;
		[Inject]
		private RefreshRoostersSignal refreshRoostersSignal;
		[Inject]
		private RefreshRoostersSignal.Trigger refreshRoostersTrigger;

	    /// <summary>
	    /// Found by a scene search on each Activate; every preview update goes through it.
	    /// </summary>
	    private MenuFighterView menuFighterView;
        /// <summary>
        /// Holds the item between showing the prestige popup and its accept callback; cancelling
        /// does not clear it.
        /// </summary>
        private CustomiseEquipmentItem equipmentToPrestige;

	    /// <summary>
	    /// Starts at 0 and is not reset on Activate, so the screen reopens on the last chosen type.
	    /// </summary>
	    private int selectedEquipmentType;
		/// <summary>
		/// Set by each Populate and picks which population path runs.
		/// </summary>
		private bool hasBlankItems;

		public override void Activate(object passthroughData, bool force)
		{
            menuFighterView = Object.FindObjectOfType<MenuFighterView>();
			view.EquipmentTypeSelected += OnEquipmentTypeSelected;
			view.EquipmentSelected += OnEquipmentSelected;
		    view.EquipmentUpgraded += OnEquipmentUpgraded;
			view.EquipmentDeselected += OnEquipmentDeselected;
			view.InfoSelected += OnInfoSelected;

		    equipItemSignal.Event += OnEquipmentSelected;
		    upgradeEquipmentSignal.Event += OnEquipmentUpgraded;
            refreshRoostersSignal.Event += OnRefreshRoosters;

            view.SelectType(selectedEquipmentType);
			PopulateWorkingModel();
			Populate();


            view.CheckForRoosters();
        }
		
		private void PopulateWorkingModel()
		{
			customiseWorkingModel.SyncEquipmentToClass();
		}

		private void Populate()
		{
		    view.Clear();

			UserFighter userFighter = Global.User.Fighter;
			List<SMEquipment> allEquipment = new List<SMEquipment>();
			// Only catalogue equipment marked rewardable or initial can become a placeholder.
			foreach (SMEquipment smEquipment in smEquipments.Values)
			{
				if (smEquipment.Rewardable || smEquipment.Initial)
				{
					allEquipment.Add(smEquipment);
				}
			}

			// Owning either shared blank item switches the whole screen to the blank-item path.
			hasBlankItems = userFighter.EquipmentItems.Find(fei => fei.Id == "shared_blank_armor" || fei.Id == "shared_blank_weapon") != null;

			// Placeholders go into this copy, not the fighter's own list, though Acquired is still
			// set directly on the fighter's owned items.
			List<FighterEquipmentItem> fighterEquipmentItems = new List<FighterEquipmentItem>(userFighter.EquipmentItems);
			if (hasBlankItems)
			{
				// With blanks, every candidate is included, type-default equipment too.
				for (int i = 0; i < allEquipment.Count; i++)
				{
					SMEquipment smEquipment = allEquipment[i];
					if (user.Fighter.HasEquipment(smEquipment.Id))
					{
						user.Fighter.GetEquipment(smEquipment.Id).Acquired = true;
					}
					else
					{
						FighterEquipmentData fighterEquipmentData = new FighterEquipmentData();
						fighterEquipmentData.id = smEquipment.Id;
						fighterEquipmentData.level = 1;
						fighterEquipmentData.xp = 0;
						// One entry per fighter class, each -1, with level 1 and no xp: a fresh
						// unowned copy.
						fighterEquipmentData.indexes = new int[userFighter.ClassIds.Length];
						for (int j = 0; j < fighterEquipmentData.indexes.Length; j++)
						{
							fighterEquipmentData.indexes[j] = -1;
						}
						FighterEquipmentItem fighterEquipmentItem = new FighterEquipmentItem(fighterEquipmentData, smEquipment);
						fighterEquipmentItem.Acquired = false;
						fighterEquipmentItems.Add(fighterEquipmentItem);
					}
				}
			}
			else
			{
				for (int i = 0; i < allEquipment.Count; i++)
				{
					SMEquipment smEquipment = allEquipment[i];
					// Without blanks, type-default equipment gets neither a placeholder nor the
					// Acquired flag, though owned type-default items remain from the copied list.
					if (smEquipment.TypeDefault) continue;
					if (user.Fighter.HasEquipment(smEquipment.Id))
					{
						user.Fighter.GetEquipment(smEquipment.Id).Acquired = true;
					}
					else
					{
						FighterEquipmentData fighterEquipmentData = new FighterEquipmentData();
						fighterEquipmentData.id = smEquipment.Id;
						fighterEquipmentData.level = 1;
						fighterEquipmentData.xp = 0;
						fighterEquipmentData.indexes = new int[userFighter.ClassIds.Length];
						for (int j = 0; j < fighterEquipmentData.indexes.Length; j++)
						{
							fighterEquipmentData.indexes[j] = -1;
						}
						FighterEquipmentItem fighterEquipmentItem = new FighterEquipmentItem(fighterEquipmentData, smEquipment);
						fighterEquipmentItem.Acquired = false;
						fighterEquipmentItems.Add(fighterEquipmentItem);
					}
				}
			}

			// Order: initially selected first, then acquired, then higher UnlockRank, then lower
			// Rarity value. For example, two acquired items of rank 5 and 3 list the rank-5 one
			// first. List.Sort is not stable, so full ties may come out in any order.
			fighterEquipmentItems.Sort(delegate (FighterEquipmentItem a, FighterEquipmentItem b)
			{
				if (a.InitialSelected && !b.InitialSelected) return -1;
				if (!a.InitialSelected && b.InitialSelected) return 1;
				if (a.Acquired && !b.Acquired) return -1;
				if (!a.Acquired && b.Acquired) return 1;
				if (a.SmEquipment.UnlockRank > b.SmEquipment.UnlockRank) return -1;
				if (a.SmEquipment.UnlockRank < b.SmEquipment.UnlockRank) return 1;
				if (a.SmEquipmentRarity.Rarity < b.SmEquipmentRarity.Rarity) return -1;
				if (a.SmEquipmentRarity.Rarity > b.SmEquipmentRarity.Rarity) return 1;
				return 0;
			});

			if (hasBlankItems)
			{
				PopulateItemsWithBlanks(fighterEquipmentItems);
			}
			else
			{
				PopulateItems(fighterEquipmentItems);
			}
		}

		private void PopulateItems(List<FighterEquipmentItem> fighterEquipmentItems)
		{
			// Becomes true when any listed item is selected; the blank entry is highlighted only
			// when none is.
			bool blankSelected = false;
			// Cleared when a type-default item is listed for this type, and then no blank entry is
			// offered.
			bool hasEquippable = true;
			// Tracks every equipment type seen, not only the displayed one, so each equipped slot
			// gets filled.
			Dictionary<int, bool> typesPopulated = new Dictionary<int, bool>();
			foreach (FighterEquipmentItem fighterEquipmentItem in fighterEquipmentItems)
			{
				bool selected = customiseWorkingModel.IsEquipmentSelected(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id);

				if (!typesPopulated.ContainsKey(fighterEquipmentItem.EquipmentType))
				{
					typesPopulated.Add(fighterEquipmentItem.EquipmentType, false);
				}
				if (selected)
				{
					view.SetEquippedItem(fighterEquipmentItem);
					typesPopulated[fighterEquipmentItem.EquipmentType] = true;
				}

				// Equipped slots are set before this filter, so only the list is limited to the
				// current class and type.
				if (!fighterEquipmentItem.AvailableForClass(classTacticsWorkingModel.ClassId) || fighterEquipmentItem.EquipmentType != selectedEquipmentType) continue;
				// Items at the "shared_blank_0" level are never listed on this path.
				if (fighterEquipmentItem.SmEquipmentLevel.Id == "shared_blank_0") continue;

				if (selected)
				{
					blankSelected = true;
				}
				if (fighterEquipmentItem.IsTypeDefault)
				{
					hasEquippable = false;
				}
				
				view.AddItem(fighterEquipmentItem, selected);
			}

			if (hasEquippable)
			{
				view.AddBlankItem(!blankSelected);
			}

			// Types with no selected item get the type-only overload; for example, if nothing of
			// type 1 is selected, SetEquippedItem(1) runs.
			foreach (KeyValuePair<int, bool> kvp in typesPopulated)
			{
				if (!kvp.Value)
				{
					view.SetEquippedItem(kvp.Key);
				}
			}
		}

		private void PopulateItemsWithBlanks(List<FighterEquipmentItem> fighterEquipmentItems)
		{
			// Unlike PopulateItems, this path adds no blank entry and no fallback for types
			// without a selected item.
			foreach (FighterEquipmentItem fighterEquipmentItem in fighterEquipmentItems)
			{
				if (customiseWorkingModel.IsEquipmentSelected(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id))
				{
					view.SetEquippedItem(fighterEquipmentItem);
				}
				if (!fighterEquipmentItem.AvailableForClass(classTacticsWorkingModel.ClassId) || fighterEquipmentItem.EquipmentType != selectedEquipmentType) continue;
				
				view.AddItem(fighterEquipmentItem, customiseWorkingModel.IsEquipmentSelected(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id));
			}
		}

		private void OnEquipmentTypeSelected(int equipmentType)
        {
			// Re-clicking the current type does nothing; a new type rebuilds the list and snaps it
			// left.
			if (selectedEquipmentType != equipmentType)
			{
				selectedEquipmentType = equipmentType;
				view.SelectType(equipmentType);
                Populate();

				view.SnapLeft();
			}
		}

		private void OnEquipmentSelected(FighterEquipmentItem fighterEquipmentItem)
        {
		    // An already-selected item is ignored, so a repeated click or EquipItemSignal does not
		    // swap again.
		    if (customiseWorkingModel.IsEquipmentSelected(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id)) return;
		    customiseWorkingModel.SwapEquipment(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id);
		    view.SelectItem(fighterEquipmentItem);
		    UpdateEquipmentOnFighter(fighterEquipmentItem);
		    view.SetEquippedItem(fighterEquipmentItem);
		}

		private void UpdateEquipmentOnFighter(FighterEquipmentItem fighterEquipmentItem)
		{
			// Generic items resolve their class variant under the key "generic", others under the
			// working class id.
			FighterEquipmentItemClass fighterEquipmentItemClass = fighterEquipmentItem.GetFighterEquipmentItemClass(fighterEquipmentItem.GenericItem ? "generic" : classTacticsWorkingModel.ClassId);

			// Fighter-dyed items use the working model's DyeA, or the fighter's saved DyeA when
			// that is null; others use the item's default dye.
			if (fighterEquipmentItem.UseFighterDye)
            {
                FighterDye dye = customiseWorkingModel.DyeA == null ? user.Fighter.DyeA : customiseWorkingModel.DyeA;
                menuFighterView.SelectEquipment(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, dye));
			}
            else
            {
                menuFighterView.SelectEquipment(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, fighterEquipmentItem.DefaultDye));
            }
            
		}
		
		private void OnEquipmentDeselected()
		{
		    customiseWorkingModel.DeselectEquipmentType(selectedEquipmentType);
		    // Looks for a type-default catalogue item of the current type whose classes include
		    // user.Fighter.ClassId; a null or empty class list never matches.
		    SMEquipment smEquipment = smEquipments.Values.FirstOrDefault(kvp =>
		    {
		        if (!kvp.TypeDefault) return false;
		        if (kvp.Type != selectedEquipmentType) return false;
		        if (kvp.FighterClass == null || kvp.FighterClass.Length == 0) return false;
		        foreach (SMFighterClass smFighterClass in kvp.FighterClass)
		        {
		            if (smFighterClass.Id == user.Fighter.ClassId)
		            {
		                return true;
		            }
		        }
		        return false;
		    });
            
		    if (smEquipment != null)
		    {
		        // The fallback preview uses that item's first level and first class entry, with
		        // the default dye.
		        menuFighterView.SelectEquipment(new FighterEquipmentInstance(new FighterEquipmentItemClass(smEquipment.Levels[0].FighterClasses[0], selectedEquipmentType), false, FighterDye.Default));
            }
		    else
		    {
		        menuFighterView.RemoveEquipment(selectedEquipmentType);
		    }

		    // so we don't reselect in this case
		    view.SelectItem(null);
		    view.SetEquippedItem(selectedEquipmentType);
		}

        private void UpdateEquippedItemColor(FighterEquipmentItem fighterEquipmentItem)
	    {
	        // Only the equipped item is re-previewed, so upgrading an unequipped item leaves the
	        // preview alone.
	        if (!customiseWorkingModel.IsEquipmentSelected(fighterEquipmentItem.EquipmentType, fighterEquipmentItem.Id)) return;
           
		    FighterEquipmentItemClass fighterEquipmentItemClass = fighterEquipmentItem.GetFighterEquipmentItemClass(fighterEquipmentItem.GenericItem ? "generic" : classTacticsWorkingModel.ClassId);

		    if (fighterEquipmentItem.UseFighterDye)
		    {
                FighterDye dye = customiseWorkingModel.DyeA == null ? user.Fighter.DyeA : customiseWorkingModel.DyeA;
                menuFighterView.SelectEquipment(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, dye));
            }
		    else
		    {
                menuFighterView.SelectEquipment(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, fighterEquipmentItem.DefaultDye));
            }
        }

	    private void OnEquipmentUpgraded(CustomiseEquipmentItem equipmentItemView)
	    {
	        // Equal amounts are enough; for example, 500 against a cost of 500 proceeds.
	        if (user.SoftCurrency >= equipmentItemView.FighterEquipmentItem.UpgradeCost)
	        {
	            // Reaching prestige level 1 needs confirmation: the item is stored and
	            // PrestigeEquipment runs on accept, while cancel has no callback.
	            if (NextLevelIsFirstPrestige(equipmentItemView.FighterEquipmentItem))
                {
                    equipmentToPrestige = equipmentItemView;
                    ErrorPopupView.Data errorPopupData = new ErrorPopupView.Data(LocalisationManager.GetFormattedLocale("prestige_popup_title", LocalisationManager.GetLocale(equipmentItemView.FighterEquipmentItem.EquipmentName)),
                        "prestige_popup_content", "option_accept", PrestigeEquipment, "option_cancel", null, true);
                    popupFactory.CreatePopup<ErrorPopupView.Data>(errorPopupData);
                }
                else
                {
                    UpgradeEquipment(equipmentItemView);
                }
	        }
	        else
	        {
                popupFactory.CreatePopup<OutOfCurrencyPopupView.Data>(new OutOfCurrencyPopupView.Data("gold", false));
            }

        }

        private bool NextLevelIsFirstPrestige(FighterEquipmentItem equipmentItem)
        {
            int levelIndex = equipmentItem.LevelIndex;
            // Reads the level after the current one, so LevelIndex 2 checks Levels[3]; a next
            // level must exist.
            SMEquipmentLevel nextEquipmentLevel = equipmentItem.SmEquipment.Levels[levelIndex + 1];
            return nextEquipmentLevel.PrestigeLevel == 1;
        }
        
        private void PrestigeEquipment()
        {
            if (equipmentToPrestige != null)
            {
                UpgradeEquipment(equipmentToPrestige);
            }
        }

        private void UpgradeEquipment(CustomiseEquipmentItem equipmentItemView)
        {
            // The level rises locally and the preview refreshes, then the upgrade view opens and
            // the list is rebuilt with the new level, and only then is the upgrade message sent.
            equipmentItemView.FighterEquipmentItem.IncLevel();
            UpdateEquippedItemColor(equipmentItemView.FighterEquipmentItem);
            EquipmentUpgradeView.Data data = new EquipmentUpgradeView.Data(equipmentItemView);
            viewLauncher.ChangeView(ViewType.EquipmentUpgradeView, data, true);
            Populate();
            NetworkManager.SendUpgradeEquipmentMessage(equipmentItemView.FighterEquipmentItem.Id);
        }

        private void OnInfoSelected(CustomiseEquipmentItem equipmentItemView)
		{
			changeViewCommand.Execute(ViewType.EquipmentInfoView, equipmentItemView, false);
		}
        
        private void OnRefreshRoosters()
        {
            view.CheckForRoosters();
        }
		
		public override void Deactivate(bool force)
		{
			// Mirrors every subscription made in Activate so a later Activate does not attach
			// handlers twice.
			view.EquipmentTypeSelected -= OnEquipmentTypeSelected;
			view.EquipmentSelected -= OnEquipmentSelected;
			view.EquipmentUpgraded -= OnEquipmentUpgraded;
			view.EquipmentDeselected -= OnEquipmentDeselected;
			view.InfoSelected -= OnInfoSelected;

		    equipItemSignal.Event -= OnEquipmentSelected;
		    upgradeEquipmentSignal.Event -= OnEquipmentUpgraded;
            refreshRoostersSignal.Event -= OnRefreshRoosters;
        }
	}
}
