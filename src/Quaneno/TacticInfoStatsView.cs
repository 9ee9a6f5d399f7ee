/*
 * Builds the list of stat rows for a tactic at its current level. Init reads the parameters for
 * the current and next level. It then adds one TacticInfoStatView row under this transform for
 * each stat whose current value is nonzero. A row shows the current value and, only for an owned
 * card that can upgrade and whose value changes, the signed difference to the next level. The rows
 * are stored by their title locale key.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class TacticInfoStatsView : MonoBehaviour
    {
        private TacticCard data;
        private string id;
        private int level;
        private int nextLevel;

        private SMTacticParameters currentLvlParams;
        private SMTacticParameters nextLvlParams;

        private Dictionary<string, TacticInfoStatView> statViews;

        public void Init(TacticCard data)
        {
            this.data = data;
            this.id = data.Id;

            // A card without fighter data is treated as level 1.
            this.level = data.fighterTactic != null ? data.fighterTactic.Level : 1;
            this.currentLvlParams = TacticManager.GetTacticParameters(id, level);

            // At max level the next level is the current one, so every difference is 0 and no
            // increments show.
            this.nextLevel = (data.fighterTactic != null && data.fighterTactic.IsMaxLevel) ? level : level + 1;
            this.nextLvlParams = TacticManager.GetTacticParameters(id, nextLevel);

            statViews = new Dictionary<string, TacticInfoStatView>();

            CreateTacticInfoStatList();
        }

        private void CreateTacticInfoStatList()
        {
            //------------ENERGY COST------------
            if (currentLvlParams.EnergyCost != 0 )
            {
                // The energy row uses a live ColorTimer as its icon, shown with the seconds
                // suffix.
                var locale = currentLvlParams.EnergyCost.ToString() + LocalisationManager.GetLocale("short_seconds");
                var colorTimer = GameObjectUtils.InstantiatePrefab("Fight/ColorTimer", "BurnTimeIcon", this.transform).GetComponent<ColorTimer>();
                colorTimer.SetMaxTime(StaticModelUtils.MaxTacticEnergyCost);
                colorTimer.UpdateTimer(currentLvlParams.EnergyCost);

                var increment = string.Empty;
                var incrementValue = nextLvlParams.EnergyCost - currentLvlParams.EnergyCost;
                // The same gate is used by every stat below: the card is owned, can upgrade, and
                // the value differs. Positive differences get a leading +, and negative ones keep
                // their own minus sign.
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }

                AddInfoStatView("burn_time_label", locale, colorTimer.gameObject, increment, "burn_time_info");
            }

            //------------DURATION OR HIT COUNT------
            if (currentLvlParams.Duration != 0)
            {
                var increment = string.Empty;
                var incrementValue = nextLvlParams.Duration - currentLvlParams.Duration;
                // For a fixed-count tactic, Duration is a hit count shown as is; otherwise it is
                // divided by 60 and shown with the seconds suffix.
                if (data.smTactic.FixedCount)
                {
                    var locale = currentLvlParams.Duration.ToString();

                    if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                    {
                        increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                    }
                    AddInfoStatView("hit_count_label", locale, "hitsnumber_icon", increment, "hit_count_info");
                }
                else
                {
                    var locale = (currentLvlParams.Duration / 60).ToString() + LocalisationManager.GetLocale("short_seconds");
                    if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                    {
                        if (incrementValue > 0) {
                            // Positive changes under 60 show one decimal, so 30 becomes +0.5;
                            // larger ones are divided by 60 without forcing decimals, so 120
                            // becomes +2.
                            if(incrementValue < 60)
                            {
                                increment = "+" + (incrementValue / 60f).ToString("F1");
                            }
                            else
                            {
                                increment = "+" + (incrementValue / 60).ToString();
                            }
                        }
                        else
                        {
                            increment = (incrementValue / 60).ToString();
                        }
                    }
                    AddInfoStatView("duration_label", locale, "timer", increment, "duration_info");
                }
            }

            //------------SPECIAL CHARGE------------
            if (currentLvlParams.SpecialCharge != 0)
            {
                var increment = string.Empty;
                var incrementValue = nextLvlParams.SpecialCharge - currentLvlParams.SpecialCharge;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }
                AddInfoStatView("special_charge_label", currentLvlParams.SpecialCharge.ToString(), "special_icon", increment, "special_charge_info");
            }

            //---------------BASE DAMAGE---------
            int baseDmg = TacticManager.GetTacticBaseDamage(data.Id, level);
            if (baseDmg != 0)
            {
                var increment = string.Empty;
                var incrementValue = TacticManager.GetTacticBaseDamage(data.Id, nextLevel) - baseDmg;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }
                AddInfoStatView("base_damage_label", baseDmg.ToString(), "damage_icon", increment, "base_damage_info");
            }

            //---------------REFLECTED DAMAGE---------
            if (currentLvlParams.ReflectedDamage != 0)
            {
                var increment = string.Empty;
                var incrementValue = nextLvlParams.ReflectedDamage - currentLvlParams.ReflectedDamage;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    // Reflected damage is a fraction shown as a percentage, so 0.25 displays as
                    // 25%.
                    increment = incrementValue > 0 ? "+" + (100 * incrementValue).ToString() + "%" : (100 * incrementValue).ToString() + "%";
                }

                AddInfoStatView("reflected_damage_label", (100 * currentLvlParams.ReflectedDamage).ToString() + "%", "damage_icon", increment, "reflected_damage_info");
            }

            //-------------DAMAGE MULTIPLIER-----------
            if (currentLvlParams.DamageMultiplier != 0)
            {
                var increment = string.Empty;
                var incrementValue = (nextLvlParams.DamageMultiplier - currentLvlParams.DamageMultiplier);
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    // N1 gives one decimal, so a difference of 0.5 shows as +0.5.
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString("N1") : incrementValue.ToString("N1");
                }
                AddInfoStatView("damage_multiplier_label", currentLvlParams.DamageMultiplier.ToString(), "damage_icon", increment, "damage_multiplier_info");
            }

            //-------------HEALTH DRAINED-----------
            if (currentLvlParams.HealthDrained != 0)
            {
                var increment = string.Empty;
                var incrementValue = nextLvlParams.HealthDrained - currentLvlParams.HealthDrained;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }
                AddInfoStatView("health_drained_label", currentLvlParams.HealthDrained.ToString(), "damage_icon", increment, "health_drained_info");
            }

            //------------HEALTH GAINED------------
            if (currentLvlParams.HealthGained != 0)
            {
                // Shown as an amount per second, for example 5/ followed by the seconds suffix.
                var locale = currentLvlParams.HealthGained.ToString() + "/" + LocalisationManager.GetLocale("short_seconds");
                var increment = string.Empty;
                var incrementValue = nextLvlParams.HealthGained - currentLvlParams.HealthGained;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }

                AddInfoStatView("health_gained_label", locale, "healthgained_icon", increment, "health_gained_info");
            }

            //---------------SPECIAL COST---------
            if (currentLvlParams.SpecialCost != 0)
            {
                var increment = string.Empty;
                var incrementValue = nextLvlParams.SpecialCost - currentLvlParams.SpecialCost;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString() : incrementValue.ToString();
                }
                AddInfoStatView("special_cost_label", currentLvlParams.SpecialCost.ToString(), "special_icon", increment, "special_cost_info");
            }

            //---------------STUN TIME---------
            float currentStunTime = TacticManager.GetTacticStunTime(data.Id, level);
            currentStunTime = (currentStunTime == 0f) ? (currentLvlParams.StunDuration / 60f) : currentStunTime;
            if (currentStunTime != 0)
            {
                var increment = string.Empty;
                // The next level's stun time follows the same fallback so both values are in the
                // same units.
                var nextStunTime = TacticManager.GetTacticStunTime(data.Id, nextLevel);
                nextStunTime = (nextStunTime == 0f) ? (nextLvlParams.StunDuration / 60f) : nextStunTime;
                var incrementValue = nextStunTime - currentStunTime;
                if (data.fighterTactic != null && data.CanUpgrade && incrementValue != 0)
                {
                    increment = incrementValue > 0 ? "+" + incrementValue.ToString("F1") : incrementValue.ToString("F1");
                }

                AddInfoStatView("stun_time_label", currentStunTime.ToString("F1") + LocalisationManager.GetLocale("short_seconds"), "stuntime_icon", increment, "stun_time_info");
            }
        }

        /// <summary>
        /// Creates a row from the prefab, named after its title key, and keys it in statViews by
        /// that title. A second row with the same title would make Dictionary.Add throw.
        /// </summary>
        private void AddInfoStatView(string locale, string amount, string assetId, string increment, string infoLocale)
        {
            var statView = GameObjectUtils.InstantiatePrefab("Meta/TacticInfoStatView", locale, this.transform).GetComponent<TacticInfoStatView>();
            statView.SetTitle(locale);
            statView.SetTotal(amount);
            statView.SetIcon(AssetManager.GetUnityAsset<Sprite>(assetId));
            statView.SetIncrement(increment);
            statView.SetInfo(infoLocale);
            statViews.Add(locale, statView);
        }

        /// <summary>
        /// Same as the other overload, but places an existing game object as the icon instead of
        /// loading a sprite.
        /// </summary>
        private void AddInfoStatView(string locale, string amount, GameObject assetObject, string increment, string infoLocale)
        {
            var statView = GameObjectUtils.InstantiatePrefab("Meta/TacticInfoStatView", locale, this.transform).GetComponent<TacticInfoStatView>();
            statView.SetTitle(locale);
            statView.SetTotal(amount);
            statView.SetIcon(assetObject);
            statView.SetIncrement(increment);
            statView.SetInfo(infoLocale);
            statViews.Add(locale, statView);
        }
    }
}
