/*
 * Identifies menus, including upgrade versions of four menus.
 */
namespace Pellabex.Quaneno
{
    public enum RoosterMenuType
	{
		FightMenu,
		MovesMenu,
		MapMenu,
        HeadEquipMenu,
        ArmorEquipMenu,
        WeaponEquipMenu,
        DyesMenu,
        EmotesMenu,
        ShopMenu,
        GuildMenu,
        /// <summary>
        /// Upgrade entries follow the base menus and take values ten through thirteen.
        /// </summary>
        MovesMenuUpgrade,
        HeadEquipMenuUpgrade,
        ArmorEquipMenuUpgrade,
        WeaponEquipMenuUpgrade,
    }
}
