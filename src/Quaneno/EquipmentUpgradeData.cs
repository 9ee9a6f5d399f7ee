/*
 * Before and after values for one equipment upgrade; HasFighterLevelledUp is true only when the
 * fighter level rose.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class EquipmentUpgradeData
	{
		public int previousEquipmentLevel;
		public int newEquipmentLevel;
		
		public int previousFighterXp;
		public int newFighterXp;

		public int previousFighterLevel;
		public int newFighterLevel;

		public bool HasFighterLevelledUp { get{ return newFighterLevel > previousFighterLevel; }}
	}
}
