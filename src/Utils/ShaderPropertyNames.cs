/*
 * Single place for shader property name strings. ShaderPropertyIDs reads them to build its integer
 * IDs, and they can also be passed directly to string-based Material calls. Each value is spelled
 * the same as its field, and both must match the name declared in the shader.
 */
using UnityEngine;

namespace Pellabex.Utils
{
/// <summary>
/// Static readonly fields are set when the type initializes, which happens before ShaderPropertyIDs
/// reads them in its own initializers.
/// </summary>
public static class ShaderPropertyNames
{
    public static readonly string _MainTex = "_MainTex";
    public static readonly string _ReplaceMap1 = "_ReplaceMap1";
    public static readonly string _ReplaceMap2 = "_ReplaceMap2";
    public static readonly string _DistortionMap = "_DistortionMap";
    public static readonly string _CardTex = "_CardTex";
    public static readonly string _NoiseParams = "_NoiseParams";
    /// <summary>
    /// The order of fields does not matter, because ShaderPropertyIDs refers to each one by name.
    /// </summary>
    public static readonly string _Factor2 = "_Factor2";
    public static readonly string _Factor = "_Factor";
    public static readonly string _Replace1A = "_Replace1A";
    public static readonly string _Replace1B = "_Replace1B";
    public static readonly string _Replace2A = "_Replace2A";
    public static readonly string _Replace2B = "_Replace2B";
    public static readonly string _ShrinkFactor = "_ShrinkFactor";
    public static readonly string _Tint = "_Tint";
    public static readonly string _ShadowColor = "_ShadowColor";
    /// <summary>
    /// The only name here without a leading underscore.
    /// </summary>
    public static readonly string worldToShadow = "worldToShadow";
    public static readonly string _Stencil = "_Stencil";
    public static readonly string _StencilComp = "_StencilComp";
    public static readonly string _StencilWriteMask = "_StencilWriteMask";
    public static readonly string _BumpAmt = "_BumpAmt";
    public static readonly string _FPOW = "_FPOW";
    public static readonly string _Angle = "_Angle";
    public static readonly string _Amount = "_Amount";
    public static readonly string _SpinSpeedOffset = "_SpinSpeedOffset";
    public static readonly string _TunnelSpeed = "_TunnelSpeed";
    public static readonly string _DarkenAmount = "_DarkenAmount";
    public static readonly string _Lightmap = "_Lightmap";
    public static readonly string _Threshold = "_Threshold";
    public static readonly string _NoiseTex = "_NoiseTex";
    public static readonly string _Gap = "_Gap";
    public static readonly string _FillColor = "_FillColor";
    public static readonly string _GapColor = "_GapColor";
}
}
