/*
 * Keeps one arena scene loaded at a time. SetActiveArena looks the id up in the static arena model
 * and unloads the scene of the arena it replaces. It then applies the new arena's fog and ambient
 * light to RenderSettings and loads its scene additively in a coroutine. ArenaLoadComplete fires
 * once that load finishes, or at once when the requested arena is already active. The rank helpers
 * filter the static model to fight arenas, sort them by ascending UnlockRank and match a rank
 * against them.
 */
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pellabex.Quaneno
{
    public class ArenaManager : PersistentSingleton<ArenaManager>
    {
        public delegate void ArenaLoadCompleteEventHandler(string arenaId);
        public event ArenaLoadCompleteEventHandler ArenaLoadComplete;

        /// <summary>
        /// Holds the arena being replaced only between SetActiveArena recording it and
        /// UnloadPreviousActiveArena unloading its scene.
        /// </summary>
        private SMArena activeArena;
        private SMArena previousActiveArena;
        private AsyncOperation async;

        public SMArena CurrentArena
        {
            get { return activeArena; }
        }

        public void SetActiveArena(string arenaId)
        {
            if (this.activeArena != null)
            {
                // Asking again for the active arena skips unloading and reloading but still raises
                // ArenaLoadComplete, and still hides the loading panel for the plinth arena.
                if (this.activeArena.Id == arenaId)
                {
                    if (CurrentArena.Id == "arena_plinth")
                    {
                        CoroutineManager.Instance.StartCoroutine(ViewUtils.DelayedHideLoadingPanel(1.0f));
                    }

                    if (ArenaLoadComplete != null)
                        ArenaLoadComplete(this.activeArena.Id);

                    return;
                }
                else
                {
                    this.previousActiveArena = this.activeArena;
                }
            }

            // A null id after an arena was active unloads that arena here and leaves no arena
            // active.
            if (this.previousActiveArena != null)
            {
                UnloadPreviousActiveArena();
            }

            if (arenaId == null)
            {
                this.activeArena = null;
            }
            else
            {
                Dictionary<string, SMArena> arenas = StaticModelManager.GetStaticModel<SMArena>();
                // An id missing from the static model throws KeyNotFoundException, and by then the
                // previous scene has already been unloaded.
                this.activeArena = arenas[arenaId];

                SetFog();
                SetAmbient();

                CoroutineManager.Instance.StartCoroutine(LoadArena());
            }
        }

        private void SetAmbient()
        {
            RenderSettings.ambientLight = ColorUtils.FromArray(this.activeArena.AmbientColor);
        }

        private void SetFog()
        {
            RenderSettings.fog = this.activeArena.FogEnabled;

            if (this.activeArena.FogEnabled)
            {
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.Exponential;
                RenderSettings.fogColor = ColorUtils.FromArray(this.activeArena.FogColor);
                RenderSettings.fogDensity = this.activeArena.FogDensity;
            }
            else
            {
                RenderSettings.fog = false;
            }
        }

        private IEnumerator LoadArena()
        {
            // Additive mode loads the scene named by the arena's asset id alongside the scenes
            // already open.
            async = SceneManager.LoadSceneAsync(this.activeArena.Asset.Id, LoadSceneMode.Additive);
            async.allowSceneActivation = true;
            yield return async;

            // A RenderSettingsCache object in the loaded scenes supplies the skybox; without one
            // the current skybox stays.
            RenderSettingsCache cache = Object.FindObjectOfType<RenderSettingsCache>();
            if (cache != null)
            {
                RenderSettings.skybox = cache.skyboxMaterial;
            }

            // Raised only after the scene and skybox are in place.
            if (ArenaLoadComplete != null)
            {
                ArenaLoadComplete(this.activeArena.Id);
            }

            if (CurrentArena.Id == "arena_plinth")
            {
                CoroutineManager.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
            }
        }

        private void UnloadPreviousActiveArena()
        {
            SceneManager.UnloadScene(previousActiveArena.Asset.Id);
            previousActiveArena = null;

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Returns the fight arena with the lowest UnlockRank that is not below rank. With unlock
        /// ranks 5, 10 and 20, rank 7 returns the arena at 10, rank 5 the one at 5, and rank 25
        /// returns null.
        /// </summary>
        public SMArena GetCurrentArenaForRank(int rank)
        {
            List<SMArena> sortedFightArenas = GetArenasSortedByUnlockRank();

            for (int i = 0; i < sortedFightArenas.Count; i++)
            {
                SMArena smArena = sortedFightArenas[i];

                if (rank <= smArena.UnlockRank)
                {
                    return smArena;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects, in ascending UnlockRank order, every fight arena whose UnlockRank is at least
        /// rank. With unlock ranks 5, 10 and 20, rank 7 yields the arenas at 10 and 20, and rank 25
        /// yields an empty list.
        /// </summary>
        public List<SMArena> GetUnlockedArenasForRank(int rank)
        {
            List<SMArena> sortedFightArena = GetArenasSortedByUnlockRank();
            List<SMArena> unlockedArenaList = new List<SMArena>();

            for (int i = 0; i < sortedFightArena.Count; i++)
            {
                SMArena smArena = sortedFightArena[i];

                if (rank <= smArena.UnlockRank)
                {
                    unlockedArenaList.Add(smArena);
                }
            }

            return unlockedArenaList;
        }

        private static List<SMArena> GetArenasSortedByUnlockRank()
        {
            Dictionary<string, SMArena> allArenas = StaticModelManager.GetStaticModel<SMArena>();
            // ToList builds a new list on each call, so sorting it leaves the static model's
            // dictionary untouched.
            List<SMArena> fightArenas = allArenas.Values.Where(sma => sma.IsFightArena).ToList();

            fightArenas.Sort(RankComparison());

            return fightArenas;
        }

        /// <summary>
        /// Orders arenas by ascending UnlockRank. List.Sort is not stable, so arenas that share an
        /// UnlockRank may come out in any order.
        /// </summary>
        private static System.Comparison<SMArena> RankComparison()
        {
            return delegate(SMArena a, SMArena b)
            {
                if(a.UnlockRank > b.UnlockRank)
                {
                    return 1;
                }
                else if(a.UnlockRank < b.UnlockRank)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            };
        }
    }
}
