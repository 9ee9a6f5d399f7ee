using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detection for what menu item is clicked. Used to
/// point users in the right direction.
/// </summary>
public enum MenuSidebarItem
{
    /// <summary>
    /// Values count from zero in this order; reordering changes serialized choices.
    /// </summary>
    TVButton,
    GuildButton,
    ShopButton,
    CustomiseButton,
    MovesButton,
    FightButton,
    MapButton
}
