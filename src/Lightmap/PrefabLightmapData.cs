/*
 * Reapplies stored lightmap settings to a prefab's renderers each time the component wakes or is
 * enabled. Awake and OnEnable both pass the serialized renderer groups and lightmap textures to
 * ApplyLightmaps. That method writes each group's index and offset-scale onto every renderer in
 * the group. Renderers using the environment default shader then have their property block
 * cleared, while other renderers get a block carrying the lightmap texture at that index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Lightmap
{
    /// <summary>
    /// ExecuteInEditMode lets Awake and OnEnable run in the editor too, so the lightmaps show
    /// outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class PrefabLightmapData : MonoBehaviour
    {
        [Serializable]
        private struct RendererInfo
        {
            /// <summary>
            /// Every renderer in one entry receives the same lightmap index and offset-scale.
            /// </summary>
            public List<Renderer> renderer;
            public int            lightmapIndex;
            public Vector4        lightmapOffsetScale;
        }

        [SerializeField]
        private List<RendererInfo> rendererInfoList;

        [SerializeField]
        private Texture2D[] lightmaps;

        private void OnEnable()
        {
            ApplyLightmaps(rendererInfoList, lightmaps);
        }

        private void Awake()
        {
            ApplyLightmaps(rendererInfoList, lightmaps);
        }

        private static void ApplyLightmaps(List<RendererInfo> rendererInfo, Texture2D[] lightmaps)
        {
            if (rendererInfo == null || rendererInfo.Count == 0)
            {
                return;
            }

            for (var i = 0; i < rendererInfo.Count; i++)
            {
                var info = rendererInfo[i];
                foreach (var renderer in info.renderer)
                {
                    // Skipped renderers keep whatever lightmap settings they already had.
                    if (renderer == null || renderer.sharedMaterial == null || renderer.sharedMaterial.shader == null)
                        continue;

                    if (renderer.sharedMaterial.shader.name == Utils.ShaderNames.EnvironmentDefault)
                    {
                        renderer.lightmapIndex = info.lightmapIndex;
                        renderer.lightmapScaleOffset = info.lightmapOffsetScale;
                        // Passing null removes any property block left by an earlier call on a
                        // non-default shader.
                        renderer.SetPropertyBlock(null);
                    }
                    else
                    {
                        renderer.lightmapIndex = info.lightmapIndex;
                        renderer.lightmapScaleOffset = info.lightmapOffsetScale;
                        var propertyBlock = new MaterialPropertyBlock();
                        // The index read back here is the one just assigned, so it selects from
                        // this component's own lightmaps array; a missing texture is logged and
                        // leaves the index and offset already written.
                        if (lightmaps[renderer.lightmapIndex] == null)
                        {
                            Debug.LogError(string.Format("Cannot find lightmap: {0} {1} {2}", renderer.lightmapIndex, renderer.name, lightmaps.Length));
                            continue;
                        }
                        propertyBlock.SetTexture(Utils.ShaderPropertyIDs._Lightmap, lightmaps[renderer.lightmapIndex]);
                        renderer.SetPropertyBlock(propertyBlock);
                    }
                }
            }
        }
    }
}
