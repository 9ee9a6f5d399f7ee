/*
 * Routes requests about a single sidebar button to one of six MenuButtonView instances, chosen by
 * a MenuSidebarItem or RoosterMenuType value. Visibility, enabled state and pulse are forwarded
 * unchanged to the matching button, and any enum value without a case throws
 * ArgumentOutOfRangeException. Rooster requests for the equipment, dye and emote menus do not use
 * the show argument. Instead they recompute the customise button's marker from RoosterManager, so
 * that one button reflects several menus at once.
 */
using System;
using Pellabex.Quaneno;
using UnityEngine;

public class MenuSidebarView : MonoBehaviour
{
    /// <summary>
    /// The six buttons are wired in the Inspector, and every public method below dereferences one
    /// of them with no null check, so each must be assigned before the first call for its item.
    /// </summary>
    [SerializeField]
    private MenuButtonView guildButton;

    [SerializeField]
    private MenuButtonView shopButton;

    [SerializeField]
    private MenuButtonView customiseButton;

    [SerializeField]
    private MenuButtonView movesButton;

    [SerializeField]
    private MenuButtonView fightButton;

    [SerializeField]
    private MenuButtonView mapButton;

    /// <summary>
    /// Unlike the rooster path, the visible flag reaches the button unchanged; no config or other
    /// state is consulted here.
    /// </summary>
    public void SetVisibility(MenuSidebarItem button, bool visible)
    {
        switch (button)
        {
            case MenuSidebarItem.GuildButton:
                guildButton.SetVisibility(visible);
                break;
            case MenuSidebarItem.ShopButton:
                shopButton.SetVisibility(visible);
                break;
            case MenuSidebarItem.CustomiseButton:
                customiseButton.SetVisibility(visible);
                break;
            case MenuSidebarItem.MovesButton:
                movesButton.SetVisibility(visible);
                break;
            case MenuSidebarItem.MapButton:
                mapButton.SetVisibility(visible);
                break;
            case MenuSidebarItem.FightButton:
                fightButton.SetVisibility(visible);
                break;
            default:
                throw new ArgumentOutOfRangeException("button", button, null);
        }
    }

    
    /// <summary>
    /// The visible parameter carries the enabled state handed to the button's SetEnabled.
    /// </summary>
    public void SetEnabled(MenuSidebarItem button, bool visible)
    {
        switch (button)
        {
            case MenuSidebarItem.GuildButton:
                guildButton.SetEnabled(visible);
                break;
            case MenuSidebarItem.ShopButton:
                shopButton.SetEnabled(visible);
                break;
            case MenuSidebarItem.CustomiseButton:
                customiseButton.SetEnabled(visible);
                break;
            case MenuSidebarItem.MovesButton:
                movesButton.SetEnabled(visible);
                break;
            case MenuSidebarItem.FightButton:
                fightButton.SetEnabled(visible);
                break;
            case MenuSidebarItem.MapButton:
                mapButton.SetEnabled(visible);
                break;
            default:
                throw new ArgumentOutOfRangeException("button", button, null);
        }
    }

    /// <summary>
    /// Single-menu types set or clear the marker on their own button using show directly. The five
    /// customise-related types and the three equipment upgrade types ignore show and rebuild the
    /// customise button's state from RoosterManager, so clearing one of them leaves the marker on
    /// while any sibling is still reported. Moves upgrades go to a separate upgrade marker on the
    /// moves button.
    /// </summary>
    public void ShowRooster(RoosterMenuType roosterMenuType, bool show)
    {


        switch (roosterMenuType)
        {
            case RoosterMenuType.GuildMenu:
                guildButton.ShowRooster(show);
                break;
            case RoosterMenuType.ShopMenu:
                shopButton.ShowRooster(show);
                break;
            case RoosterMenuType.MovesMenu:
                movesButton.ShowRooster(show);
                break;
            case RoosterMenuType.FightMenu:
                fightButton.ShowRooster(show);
                break;
            case RoosterMenuType.MapMenu:
                mapButton.ShowRooster(show);
                break;
            case RoosterMenuType.HeadEquipMenu:
            case RoosterMenuType.ArmorEquipMenu:
            case RoosterMenuType.WeaponEquipMenu:
            case RoosterMenuType.DyesMenu:
            case RoosterMenuType.EmotesMenu:
                // Example: ShowRooster(HeadEquipMenu, false) while HasRooster("DyesMenu") is true
                // still leaves the customise marker shown.
                CheckForCustomiseRooster();
                break;
            case RoosterMenuType.MovesMenuUpgrade:
                movesButton.ShowUpgradeRooster(show);
                break;
            case RoosterMenuType.HeadEquipMenuUpgrade:
            case RoosterMenuType.ArmorEquipMenuUpgrade:
            case RoosterMenuType.WeaponEquipMenuUpgrade:
                CheckForCustomiseUpgradeRooster();
                break;
            default:
                throw new ArgumentOutOfRangeException("roosterMenuType", roosterMenuType, null);
        }
    }

    /// <summary>
    /// The customise upgrade marker is on when any of the head, armour or weapon upgrade names is
    /// reported by RoosterManager, and off only when none is; dyes and emotes are not part of this
    /// check.
    /// </summary>
    private void CheckForCustomiseUpgradeRooster()
    {

        var headEnabled =
            RoosterManager.HasRooster(RoosterMenuType.HeadEquipMenuUpgrade.ToString());
        var armourEnabled =
            RoosterManager.HasRooster(RoosterMenuType.ArmorEquipMenuUpgrade.ToString());
        var weaponEnabled =
            RoosterManager.HasRooster(RoosterMenuType.WeaponEquipMenuUpgrade.ToString());

        if (!headEnabled && !armourEnabled && !weaponEnabled)
        {
            customiseButton.ShowUpgradeRooster(false);
        }
        else
        {
            customiseButton.ShowUpgradeRooster(true);
        }
    }

    /// <summary>
    /// RoosterManager is queried with each enum member's ToString() name, so the keys are the exact
    /// member names; the marker is hidden only when all five report false.
    /// </summary>
    private void CheckForCustomiseRooster()
    {

        var dyesEnabled =
            RoosterManager.HasRooster(RoosterMenuType.DyesMenu.ToString());
        var emotesEnabled =
            RoosterManager.HasRooster(RoosterMenuType.EmotesMenu.ToString());
        var headEnabled =
            RoosterManager.HasRooster(RoosterMenuType.HeadEquipMenu.ToString());
        var armourEnabled =
            RoosterManager.HasRooster(RoosterMenuType.ArmorEquipMenu.ToString());
        var weaponEnabled =
            RoosterManager.HasRooster(RoosterMenuType.WeaponEquipMenu.ToString());



        if (!dyesEnabled && !emotesEnabled && !headEnabled && !armourEnabled && !weaponEnabled)
        {
            customiseButton.ShowRooster(false);
        }
        else
        {
            customiseButton.ShowRooster(true);
        }
    }

    /// <summary>
    /// Forwards the pulse flag to one button; an unlisted item throws like the other switches.
    /// </summary>
    public void EnablePulse(MenuSidebarItem button, bool isEnabled)
    {
        switch (button)
        {
            case MenuSidebarItem.GuildButton:
                guildButton.EnablePulse(isEnabled);
                break;
            case MenuSidebarItem.ShopButton:
                shopButton.EnablePulse(isEnabled);
                break;
            case MenuSidebarItem.CustomiseButton:
                customiseButton.EnablePulse(isEnabled);
                break;
            case MenuSidebarItem.MovesButton:
                movesButton.EnablePulse(isEnabled);
                break;
            case MenuSidebarItem.FightButton:
                fightButton.EnablePulse(isEnabled);
                break;
            case MenuSidebarItem.MapButton:
                mapButton.EnablePulse(isEnabled);
                break;
            default:
                throw new ArgumentOutOfRangeException("button", button, null);
        }
    }
}
