/*
 * Pairs one fighter equipment instance with the scene transforms that place and show it: a primary
 * locator and item, plus an optional secondary pair.
 */
using System;
using Pellabex.Quaneno;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Quaneno
{
    public class EquippedItem
    {
        /// <summary>
        /// Leaves the secondary locator and item null; only the five-argument overload fills them.
        /// </summary>
        public EquippedItem(FighterEquipmentInstance equipmentInstance, Transform primaryLocator, Transform primaryItem)
        {
            this.equipmentInstance = equipmentInstance;
            this.primaryLocator = primaryLocator;
            this.primaryItem = primaryItem;
        }

        /// <summary>
        /// Chains to the three-argument constructor, so the primary fields are set before the
        /// secondary pair.
        /// </summary>
        public EquippedItem(
            FighterEquipmentInstance equipmentInstance,
            Transform primaryLocator,
            Transform primaryItem,
            Transform secondaryLocator,
            Transform secondaryItem
        ) : this(equipmentInstance, primaryLocator, primaryItem)
        {
            this.secondaryLocator = secondaryLocator;
            this.secondaryItem = secondaryItem;
        }

        public FighterEquipmentInstance equipmentInstance;
        public Transform primaryLocator;
        public Transform primaryItem;
        public Transform secondaryLocator;
        public Transform secondaryItem;
    }
}
