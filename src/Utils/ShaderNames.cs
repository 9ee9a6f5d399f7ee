/*
 * Shared string constants: shader names under the Pellabex prefix, plus the keys and values used
 * with shader tags.
 */
namespace Pellabex.Utils
{
    public static class ShaderNames
    {
        /// <summary>
        /// A full screen default game shader
        /// </summary>
        public static readonly string EnvironmentDefault = "Pellabex/Environment Default";
        public static readonly string MapSquareLightmap = "Pellabex/Map Square Lightmap";
        public static readonly string TacticCard3D = "Pellabex/3D Tactic Card";
        public static readonly string SkinCompositor = "Pellabex/Skin Compositor";

        //UI
        public static readonly string UiColouriser = "Pellabex/UI/Colouriser";
    }

    /// <summary>
    /// Keys of shader tags; the values those tags take are kept apart in ShaderTagValues, in lower
    /// case.
    /// </summary>
    public static class ShaderTags
    {
        public static string RenderType = "RenderType";
        public static string Special = "Special";
    }

    public static class ShaderTagValues
    {
        public static string Transparent = "transparent";
        public static string Opaque = "opaque";
        public static string True = "true";
    }
}
