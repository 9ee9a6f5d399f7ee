/*
 * Builds the list of stat rows for one equipment item. Init reads the item's current level entry
 * and the entry it would reach on upgrade, then CreateEquipmentInfoStatList checks the current
 * entry's stats in a fixed order. For every nonzero stat it formats a signed total and, when an
 * upgrade is possible, a signed difference, and passes both to AddInfoStatView. AddInfoStatView
 * instantiates a row prefab under this object's transform and records it in statViews, keyed by
 * its label locale. Init must be the entry point, because both level entries and the dictionary
 * are only set there, and rows appear in the order the stats are checked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pellabex.Assets;
using Pellabex.UI;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class EquipmentInfoStatsView : MonoBehaviour
    {
        /// <summary>
        /// The item being shown. Its CanUpgrade flag decides whether any difference text is
        /// produced for a row.
        /// </summary>
        private FighterEquipmentItem data;

        /// <summary>
        /// Level numbers are one-based, so they are turned into indices by subtracting one before
        /// reading SmEquipment.Levels.
        /// </summary>
        private int level;
        private int nextLevel;

        /// <summary>
        /// Every stat row reads its total from currentLvlParams, and its difference is
        /// nextLvlParams minus currentLvlParams.
        /// </summary>
        private SMEquipmentLevel currentLvlParams;
        private SMEquipmentLevel nextLvlParams;

        /// <summary>
        /// Keyed by label locale. Dictionary.Add throws on a duplicate key, so each label can be
        /// added only once per dictionary.
        /// </summary>
        private Dictionary<string, TacticInfoStatView> statViews;

        public void Init(FighterEquipmentItem data)
        {
            this.data = data;

            level = data.Level;
            // Level 3 reads Levels[2]. A Level of 0 would index -1 and throw.
            currentLvlParams = this.data.SmEquipment.Levels[level - 1];

            // At max level the next entry is the current one, so every difference below is zero
            // and no increment text appears. Otherwise level 3 is compared with Levels[3].
            nextLevel = this.data.IsMaxLevel ? level : level + 1;
            nextLvlParams = this.data.SmEquipment.Levels[nextLevel - 1];

            // Created before the list is built because AddInfoStatView adds each new row to it.
            statViews = new Dictionary<string, TacticInfoStatView>();
            CreateEquipmentInfoStatList();
        }

        private void CreateEquipmentInfoStatList()
        {
            // Fractional stats are shown as whole percentages. For example, 0.15 becomes
            // Convert.ToInt32(15f), which is "15%" and then "+15%". Convert.ToInt32 rounds to the
            // nearest integer, so float noise such as 14.9999 still shows 15.
            if (currentLvlParams.BlockingDamage != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.BlockingDamage)).ToString()
                        + "%";
                
                // Negative values already carry a minus sign from ToString, so only positive
                // values need a prefix.
                if (currentLvlParams.BlockingDamage > 0)
                    amountString = amountString.Insert(0, "+");
                
                // The increment stays empty unless the item can upgrade and the next level
                // differs. For example, a current value of 0.10 and a next value of 0.15 give a
                // difference of 0.05, which shows as "+5%". A negative difference gets its minus
                // sign from ToString.
                string increment = string.Empty;
                float difference = nextLvlParams.BlockingDamage - currentLvlParams.BlockingDamage;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                // The fifth argument (increaseIsGood) is false for this stat. The last three
                // booleans go to the row's SetStatColor together with the raw signs of the total
                // and of the difference. The difference sign is passed even when the increment
                // text is empty.
                AddInfoStatView("blocking_damage_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_blocking_damage"),
                                increment,
                                false,
                                currentLvlParams.BlockingDamage > 0,
                                difference > 0,
                                "blockdmg_stat_desc");
            }

            // Same formatting as blocking damage, but an increase is flagged as good.
            if (currentLvlParams.BlockDuration != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.BlockDuration)).ToString()
                        + "%";
                
                if (currentLvlParams.BlockDuration > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.BlockDuration - currentLvlParams.BlockDuration;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("block_duration_label",
                    amountString,
                    LocalisationManager.GetLocale("modifier_block_duration"),
                    increment,
                    true,
                    currentLvlParams.BlockDuration > 0,
                    difference > 0,
                    "blockdur_stat_desc");
            }

            // Same pattern, with increaseIsGood false.
            if (currentLvlParams.BlockStunDuration != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.BlockStunDuration)).ToString()
                        + "%";
                
                if (currentLvlParams.BlockStunDuration > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.BlockStunDuration - currentLvlParams.BlockStunDuration;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("block_stun_duration_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_block_stun_duration"),
                                increment,
                                false,
                                currentLvlParams.BlockStunDuration > 0,
                                difference > 0,
                                "blockstun_stat_desc");
            }

            // Same pattern, with increaseIsGood true.
            if (currentLvlParams.ParryChance != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.ParryChance)).ToString()
                        + "%";

                if (currentLvlParams.ParryChance > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.ParryChance - currentLvlParams.ParryChance;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("parry_chance_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_parry_chance"),
                                increment,
                                true,
                                currentLvlParams.ParryChance > 0,
                                difference > 0,
                                "parry_stat_desc");
            }

            // Same pattern, with increaseIsGood true.
            if (currentLvlParams.DefensiveTacticDuration != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.DefensiveTacticDuration)).ToString()
                        + "%";
                
                if (currentLvlParams.DefensiveTacticDuration > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.DefensiveTacticDuration - currentLvlParams.DefensiveTacticDuration;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("defensive_tactic_duration_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_defensive_tactic_duration"),
                                increment,
                                true,
                                currentLvlParams.DefensiveTacticDuration > 0,
                                difference > 0,
                                "defense_stat_desc");
            }

            // Same pattern, with increaseIsGood false.
            if (currentLvlParams.SpecialCharge != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.SpecialCharge)).ToString()
                        + "%";

                if (currentLvlParams.SpecialCharge > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.SpecialCharge - currentLvlParams.SpecialCharge;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("total_special_charge_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_special_charge"),
                                increment,
                                false,
                                currentLvlParams.SpecialCharge > 0,
                                difference > 0,
                                "special_stat_desc");
            }

            // Same pattern, with increaseIsGood true.
            if (currentLvlParams.Speed != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.Speed)).ToString()
                        + "%";

                if (currentLvlParams.Speed > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.Speed - currentLvlParams.Speed;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("movement_speed_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_movement_speed"),
                                increment,
                                true,
                                currentLvlParams.Speed > 0,
                                difference > 0,
                                "speed_stat_desc");
            }

            // Health is an integer shown as a raw number with no scaling or percent sign. For
            // example, 50 shows as "+50", and a next level of 80 gives an increment of "+30".
            if (currentLvlParams.Health != 0)
            {
                var amountString = currentLvlParams.Health.ToString();
                
                if (currentLvlParams.Health > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                int difference = nextLvlParams.Health - currentLvlParams.Health;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + difference.ToString() : difference.ToString();
                }

                AddInfoStatView("health_bonus_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_health"),
                                increment,
                                true,
                                currentLvlParams.Health > 0,
                                difference > 0,
                                "health_stat_desc");
            }

            // Formatted as a percentage like the other fractional stats.
            if (currentLvlParams.Bot != 0f)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.Bot)).ToString()
                        + "%";
                
                if (currentLvlParams.Bot > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.Bot - currentLvlParams.Bot;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                AddInfoStatView("bot_bonus_label",
                                amountString,
                                LocalisationManager.GetLocale("modifier_bot"),
                                increment,
                                true,
                                currentLvlParams.Bot > 0,
                                difference > 0,
                                "bot_stat_desc");
            }

            if (currentLvlParams.Damage != 0)
            {
                var amountString = (Convert.ToInt32(100f * currentLvlParams.Damage)).ToString()
                        + "%";
                
                if (currentLvlParams.Damage > 0)
                    amountString = amountString.Insert(0, "+");
                
                string increment = string.Empty;
                float difference = nextLvlParams.Damage - currentLvlParams.Damage;

                if (data.CanUpgrade && difference != 0)
                {
                    increment = (difference > 0) ? "+" + Convert.ToInt32(100f * difference).ToString() + "%"
                                : Convert.ToInt32(100f * difference).ToString() + "%";
                }

                // The title and description come from the damage tags. A null list gives the
                // generic damage texts. Otherwise only the first tag is checked: "projectile"
                // selects the projectile texts and any other value selects melee. A non-null
                // DamageTags must therefore have at least one entry.
                string damageTag = string.Empty;
                string infoLocale = string.Empty;
                if (currentLvlParams.DamageTags != null)
                {
                    if (currentLvlParams.DamageTags[0] == "projectile")
                    {
                        damageTag = LocalisationManager.GetLocale("modifier_bonus_projectile");
                        infoLocale = "projectiledmg_stat_desc";
                    }   
                    else
                    {
                        damageTag = LocalisationManager.GetLocale("modifier_bonus_melee");
                        infoLocale = "meleedmg_stat_desc";
                    }     
                }
                else
                {
                    damageTag = LocalisationManager.GetLocale("modifier_bonus_damage");
                    infoLocale = "melee_projectile_dmg_stat_desc";
                }

                // The localised damageTag goes into the assetId parameter. AddInfoStatView treats
                // it as an icon string if it starts with "<", and otherwise loads it as a Sprite
                // asset id.
                AddInfoStatView("damage_bonus_label",
                                amountString,
                                damageTag,
                                increment,
                                true,
                                currentLvlParams.Damage > 0,
                                difference > 0,
                                infoLocale);
            }

            if (currentLvlParams.Resistance != 0)
            {
                // Display signs are inverted for resistance. For example, 0.2 becomes "20%" and
                // then "-20%", while -0.1 becomes "-10%" and then "+10%".
                var amountString = (Convert.ToInt32(100f * currentLvlParams.Resistance)).ToString()
                        + "%";

                // This is intentional, be mindful of logic.
                if (currentLvlParams.Resistance < 0)
                    amountString = amountString.Replace("-", "+");
                else
                    amountString = amountString.Insert(0, "-");
                                                       
                string increment = string.Empty;
                float difference = nextLvlParams.Resistance - currentLvlParams.Resistance;

                if (data.CanUpgrade && difference != 0)
                {
                    // The difference is inverted the same way. For example, a current value of 0.2
                    // and a next value of 0.3 give a difference of 0.1, which shows as "-10%".
                    increment = Convert.ToInt32(100f * difference).ToString() + "%";

                    // This is intentional, be mindful of logic.
                    if (difference < 0)
                        increment = increment.Replace("-", "+");
                    else
                        increment = increment.Insert(0, "-");                   
                }

                // Tags are chosen by the same rule as damage: null means generic, and otherwise
                // only the first entry is compared with "projectile".
                string resistanceTag = string.Empty;
                string infoLocale = string.Empty;
                if (currentLvlParams.ResistanceTags != null)
                {
                    if (currentLvlParams.ResistanceTags[0] == "projectile")
                    {
                        resistanceTag = LocalisationManager.GetLocale("modifier_resistance_projectile");
                        infoLocale = "projectileresist_stat_desc";
                    }
                    else
                    {
                        resistanceTag = LocalisationManager.GetLocale("modifier_resistance_melee");
                        infoLocale = "meleeresist_stat_desc";
                    }
                }
                else
                {
                    resistanceTag = LocalisationManager.GetLocale("modifier_resistance");
                    infoLocale = "melee_projectile_resist_stat_desc";
                }

                // The booleans passed here are the raw signs of the value and the difference, not
                // the inverted signs shown in the text, and increaseIsGood is false.
                AddInfoStatView("resistance_label",
                                amountString,
                                resistanceTag,
                                increment,
                                false,
                                currentLvlParams.Resistance > 0,
                                difference > 0,
                                infoLocale);
            }
        }

        /// <summary>
        /// Instantiates the row prefab under this object's transform, with the locale as its name,
        /// and uses the locale as the row title. An icon string starting with "&lt;" goes to the
        /// string overload of SetIcon. Any other string is loaded as a Sprite through AssetManager.
        /// Adding the row to statViews throws if the same locale was already added.
        /// </summary>
        private void AddInfoStatView(string locale, string amount, string assetId, string increment, bool increaseIsGood, bool isPositive, bool incIsPositive, string infoLocale)
        {
            var view = GameObjectUtils.InstantiatePrefab("Meta/TacticInfoStatView", locale, transform)
                                            .GetComponent<TacticInfoStatView>();
            view.SetTitle(locale);
            view.SetTotal(amount);
            view.SetInfo(infoLocale);

            if (assetId.StartsWith("<"))
                view.SetIcon(assetId);
            else
                view.SetIcon(AssetManager.GetUnityAsset<Sprite>(assetId));
            view.SetIncrement(increment);
            view.SetStatColor(increaseIsGood, isPositive, incIsPositive);
            statViews.Add(locale, view);
        }

        /// <summary>
        /// Does the same as the string overload, but takes the icon as a GameObject and sets the
        /// info text last.
        /// </summary>
        private void AddInfoStatView(string locale, string amount, GameObject assetObject, string increment, bool increaseIsGood, bool isPositive, bool incIsPositive, string infoLocale)
        {
            var view = GameObjectUtils.InstantiatePrefab("Meta/TacticInfoStatView", locale, transform)
                                            .GetComponent<TacticInfoStatView>();
            view.SetTitle(locale);
            view.SetTotal(amount);
            view.SetIcon(assetObject);
            view.SetIncrement(increment);
            view.SetStatColor(increaseIsGood, isPositive, incIsPositive);
            view.SetInfo(infoLocale);
            statViews.Add(locale, view);
        }
    }
}
