/*
 * Keeps notification counts ("roosters") per menu in PlayerPrefs, keyed by the menu type's enum
 * name, alongside two in-memory dictionaries from item id to menu type. Adding or removing an item
 * rooster updates its dictionary and moves the owning menu's counter up or down by one, never
 * below zero. New-item roosters also write a 1/0 flag in PlayerPrefs under the item id, while
 * upgrade roosters live only in the dictionary; their menu counters are still persisted. Each
 * write is followed by PlayerPrefs.Save.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Pellabex.Quaneno
{
    public static class RoosterManager
    {
        /// <summary>
        /// Item id to menu type for new-item roosters; RemoveAllRoosters reads it to find a menu's
        /// items.
        /// </summary>
        public static Dictionary<string, RoosterMenuType> roosters = new Dictionary<string, RoosterMenuType>();
        /// <summary>
        /// Upgrade item id to menu type; the ContainsKey guards keep each id counted once in its
        /// menu.
        /// </summary>
        public static Dictionary<string, RoosterMenuType> upgradeRoosters = new Dictionary<string, RoosterMenuType>();

        #region New Menu Roosters

        /// <summary>
        /// Adds a new rooster to a specific menu
        /// </summary>
        /// <param name="roosterMenuType"></param>
        public static void AddNewMenuRooster(RoosterMenuType roosterMenuType)
        {
            int amount = GetRoosterAmount(roosterMenuType.ToString());
            PlayerPrefs.SetInt(roosterMenuType.ToString(), amount + 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Removes a new rooster to a specific menu
        /// </summary>
        /// <param name="roosterMenuType"></param>
        public static void RemoveNewMenuRooster(RoosterMenuType roosterMenuType)
        {
            int amount = GetRoosterAmount(roosterMenuType.ToString());

            // At zero nothing is written, so the stored count can't go negative.
            if(amount > 0)
            {
                PlayerPrefs.SetInt(roosterMenuType.ToString(), amount - 1);
                PlayerPrefs.Save();
            }
        }

        #endregion

        #region Upgrade Roosters

        /// <summary>
        /// Adds a new upgrade rooster for a specific upgrade menu based on an item id
        /// </summary>
        /// <param name="roosterMenuType"></param>
        /// <param name="upgradeItemId"></param>
        public static void AddUpgradeRooster(RoosterMenuType roosterMenuType, string upgradeItemId)
        {
            // A duplicate id is ignored entirely, so the menu counter rises once per item.
            if(upgradeRoosters.ContainsKey(upgradeItemId) == false)
            {
                upgradeRoosters.Add(upgradeItemId, roosterMenuType);

                // Add notification for the upgrade parent menu
                AddUpgradeMenuRooster(roosterMenuType);
            }
        }

        public static void RemoveUpgradeRooster(RoosterMenuType roosterMenuType, string upgradeItemId)
        {
            if(upgradeRoosters.ContainsKey(upgradeItemId))
            {
                upgradeRoosters.Remove(upgradeItemId);

                // Remove notification for the upgrade parent menu
                RemoveUpgradeMenuRooster(roosterMenuType);
            }
        }

        public static void RemoveAllUpgradeRoosters()
        {
            Debug.Log("Upgrade roosters count: " + upgradeRoosters.Count);

            if(upgradeRoosters.Count > 0)
            { 
                // The key list is copied first because removing entries while enumerating Keys
                // directly would throw.
                foreach(var key in upgradeRoosters.Keys.ToList())
                {
                    upgradeRoosters.Remove(key);
                }
            }

            // Only these four upgrade menu counters are reset; other menu counters keep their
            // values.
            PlayerPrefs.SetInt(RoosterMenuType.ArmorEquipMenuUpgrade.ToString(), 0);
            PlayerPrefs.SetInt(RoosterMenuType.HeadEquipMenuUpgrade.ToString(), 0);
            PlayerPrefs.SetInt(RoosterMenuType.WeaponEquipMenuUpgrade.ToString(), 0);
            PlayerPrefs.SetInt(RoosterMenuType.MovesMenuUpgrade.ToString(), 0);

            PlayerPrefs.Save();
        }

        #endregion

        #region Upgrade Menu Roosters

        public static void AddUpgradeMenuRooster(RoosterMenuType roosterMenuType)
        {
            int amount = GetRoosterAmount(roosterMenuType.ToString());
            PlayerPrefs.SetInt(roosterMenuType.ToString(), amount + 1);
            PlayerPrefs.Save();
        }

        public static void RemoveUpgradeMenuRooster(RoosterMenuType roosterMenuType)
        {
            int amount = GetRoosterAmount(roosterMenuType.ToString());

            if(amount > 0)
            {
                PlayerPrefs.SetInt(roosterMenuType.ToString(), amount - 1);
                PlayerPrefs.Save();
            }
        }

        #endregion

        #region General Roosters

        public static void RemoveAllRoosters(RoosterMenuType roosterMenuType)
        {
            List<string> keysToRemove = new List<string>();

            // Matching keys are collected before removing, because RemoveNewRooster edits the
            // dictionary being searched.
            foreach(var kvp in roosters.Where(kvp => kvp.Value == roosterMenuType).ToList())
            {
                keysToRemove.Add(kvp.Key);
            }
            
            foreach(var key in keysToRemove)
            {
                RemoveNewRooster(roosterMenuType, key);
            }
        }

        /// <summary>
        /// Adds a new rooster for a specific menu type and item based on an item id
        /// </summary>
        /// <param name="roosterMenuType"></param>
        /// <param name="newItemId"></param>
        public static void AddNewRooster(RoosterMenuType roosterMenuType, string newItemId)
        {
            // Add throws on an id already in the dictionary; by then the item flag is written but
            // the menu counter isn't raised.
            PlayerPrefs.SetInt(newItemId, 1);
            PlayerPrefs.Save();
            roosters.Add(newItemId, roosterMenuType);

            AddNewMenuRooster(roosterMenuType);
        }

        /// <summary>
        /// Removes a rooster for a specific menu type and item based on an item id
        /// </summary>
        /// <param name="roosterMenuType"></param>
        /// <param name="newItemId"></param>
        public static void RemoveNewRooster(RoosterMenuType roosterMenuType, string newItemId)
        {
            PlayerPrefs.SetInt(newItemId, 0);
            PlayerPrefs.Save();

            // Removing an absent id doesn't throw, and the menu counter below still drops by one
            // if above zero.
            roosters.Remove(newItemId);

            RemoveNewMenuRooster(roosterMenuType);
        }

        public static int GetRoosterAmount(string roosterTypeId)
        {
            // PlayerPrefs.GetInt returns 0 for a key never set, so unknown ids read as no
            // roosters.
            return PlayerPrefs.GetInt(roosterTypeId);
        }

        public static bool HasRooster(string roosterTypeId)
        {
            return GetRoosterAmount(roosterTypeId) >= 1 ? true : false;
        }

        public static RoosterMenuType GetEquipMenuType(int equipmentType)
        {
            RoosterMenuType result;

            // Head and Armor get their own menus; every other value, unknown ones included, maps
            // to the weapon menu.
            switch(equipmentType)
            {
                case (int)EquipmentType.Head:
                    result = RoosterMenuType.HeadEquipMenu;
                    break;
                case (int)EquipmentType.Armor:
                    result = RoosterMenuType.ArmorEquipMenu;
                    break;
                default:
                    result = RoosterMenuType.WeaponEquipMenu;
                    break;
            }

            return result;
        }

        #endregion
    }
}
