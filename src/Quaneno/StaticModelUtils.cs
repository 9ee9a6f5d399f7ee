/*
 * Static helpers over StaticModelManager tables. Fighter prefabs are looked up by class id and
 * cached once found; lookups that fail aren't cached, so they repeat on each call. The highest
 * tactic energy cost is computed on first use and cached, with int.MinValue meaning not yet
 * computed. Other helpers scan tables linearly for the base and top ranks, a rank-indexed
 * hard-currency price, and a tactic's parameters at a given level.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.Assets;

namespace Pellabex.Quaneno
{
    public class StaticModelUtils
    {
        private static Dictionary<string, GameObject> fighterClassAssetMap = new Dictionary<string, GameObject>();
        /// <summary>
        /// If the computed maximum is itself int.MinValue, as when no tactic has parameters, the
        /// property recomputes on every access.
        /// </summary>
        private static int maxTacticEnergyCost = int.MinValue;

        public static int MaxTacticEnergyCost
        {
            get
            {
                if(maxTacticEnergyCost != int.MinValue)
                {
                    return maxTacticEnergyCost;
                }

                // The computation scans all parameter entries once per tactic, so it costs tactics
                // times parameters; caching avoids repeating it.
                maxTacticEnergyCost = StaticModelUtils.GetMaxTacticEnergyCost();

                return maxTacticEnergyCost;
            }
        }

        public static GameObject GetFighterAssetByClassId(string fighterClassId)
        {
            if(fighterClassAssetMap.ContainsKey(fighterClassId))
            {
                return fighterClassAssetMap[fighterClassId];
            }
            else
            {
                var staticModel = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterClassId);

                if(staticModel != null)
                {
                    GameObject go = AssetManager.GetUnityAsset<GameObject>(staticModel.Asset.Id);

                    // A null asset isn't added to the map, so the next call tries the load again.
                    if(go != null)
                    {
                        fighterClassAssetMap.Add(fighterClassId, go);
                        return go;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public static FighterView InstantiateFighterPrefabByClassId(string fighterClassId)
        {
            GameObject go = GetFighterAssetByClassId(fighterClassId);

            if(go != null)
            {
                GameObject goInstance = GameObject.Instantiate(go);
                // Without a FighterView on the prefab, the instance stays in the scene and the
                // method returns null.
                FighterView fighterView = goInstance.GetComponent<FighterView>();

                if(fighterView != null)
                {
                    return fighterView;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static int GetMaxTacticEnergyCostByTacticId(string tacticId)
        {
            var sMapTacticParams = StaticModelManager.GetStaticModel<SMTacticParameters>();

            // With no parameter entry for this tactic id the result stays int.MinValue.
            int maxEnergyCost = int.MinValue;

            foreach(var tacticParams in sMapTacticParams.Values)
            {
                if(tacticParams.Tactic.Id == tacticId)
                {
                    if(tacticParams.EnergyCost > maxEnergyCost)
                    {
                        maxEnergyCost = tacticParams.EnergyCost;
                    }
                }
            }

            return maxEnergyCost;
        }

        /// <summary>
        /// Get the highest energy cost of any card in the game
        /// </summary>
        /// <returns></returns>
        public static int GetMaxTacticEnergyCost()
        {
            var sMapTactic = StaticModelManager.GetStaticModel<SMTactic>();

            int maxEnergyCost = int.MinValue;

            foreach(var tactic in sMapTactic.Values)
            {
                // Example: tactic A with parameter costs 2 and 4 and tactic B with 3 gives 4.
                int maxEnergyCostOfCurrentTactic = GetMaxTacticEnergyCostByTacticId(tactic.Id);

                if(maxEnergyCostOfCurrentTactic > maxEnergyCost)
                {
                    maxEnergyCost = maxEnergyCostOfCurrentTactic;
                }
            }

            return maxEnergyCost;
        }

        public static int GetBaseRank()
        {
            Dictionary<string, SMRank> sRank = StaticModelManager.GetStaticModel<SMRank>();

            if(sRank != null)
            {
                foreach(var tmpRank in sRank.Values)
                {
                    // The first entry typed "base" wins; with none, 11 is returned, the same
                    // default rank CrateAssetBuilder uses.
                    if (tmpRank.Type == "base")
                    {
                        return tmpRank.Rank;
                    }
                }
            }

            return 11;
        }

        public static int GetTopRank()
        {
            Dictionary<string, SMRank> sRank = StaticModelManager.GetStaticModel<SMRank>();

            if(sRank != null)
            {
                foreach(var tmpRank in sRank.Values)
                {
                    // The first entry typed "top" wins; with none, 1 is returned.
                    if (tmpRank.Type == "top")
                    {
                        return tmpRank.Rank;
                    }
                }
            }

            return 1;
        }

        public static int GetShopRewardHardCurrencyPrice(SMReward sMReward)
        {
            // Rank 1 maps to index 0; ranks past the array end use the last price, so rank 5 with
            // three prices reads index 2.
            var rank = Global.User.Fighter.Rank - 1;

            if(sMReward.HardCurrencyPrice.Length <= rank)
            {
                rank = sMReward.HardCurrencyPrice.Length - 1;
            }

            return sMReward.HardCurrencyPrice[rank];
        }

        public static SMTacticParameters GetParametersForTactic(string tacticId, int level)
        {
            var tacticParams = StaticModelManager.GetStaticModel<SMTacticParameters>();

            // Both tactic id and level must match; the first such entry is returned, or null when
            // none does.
            foreach(var tacticParam in tacticParams.Values)
            {
                if(tacticParam.Tactic.Id == tacticId)
                {
                    if(tacticParam.Level == level)
                    {
                        return tacticParam;
                    }
                }
            }

            return null;
        }
    }
}
