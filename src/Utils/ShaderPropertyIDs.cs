/*
 * Caches integer IDs for shader properties by passing each string from ShaderPropertyNames through
 * Shader.PropertyToID, so material and shader setters can take ints instead of hashing names on
 * every call. The fields are filled by static initialization when the class is first used, and
 * that initialization reads ShaderPropertyNames, which Unity initializes first. PropertyToID gives
 * the same ID for the same name during one run, but IDs can change between runs, so they must not
 * be saved or serialized.
 */
using UnityEngine;

namespace Pellabex.Utils
{
/// <summary>
/// The fields are static readonly rather than const because PropertyToID runs at runtime and cannot
/// be a compile-time constant.
/// </summary>
public static class ShaderPropertyIDs
{
    /// <summary>
    /// Adding an ID needs a matching field in ShaderPropertyNames, since each initializer reads the
    /// name from there rather than from a literal.
    /// </summary>
    public static readonly int _Replace1A = Shader.PropertyToID(ShaderPropertyNames._Replace1A);
    public static readonly int _Replace1B = Shader.PropertyToID(ShaderPropertyNames._Replace1B);
    public static readonly int _Replace2A = Shader.PropertyToID(ShaderPropertyNames._Replace2A);
    public static readonly int _Replace2B = Shader.PropertyToID(ShaderPropertyNames._Replace2B);
    public static readonly int _MainTex = Shader.PropertyToID(ShaderPropertyNames._MainTex);
    public static readonly int _ReplaceMap1 = Shader.PropertyToID(ShaderPropertyNames._ReplaceMap1);
    public static readonly int _ReplaceMap2 = Shader.PropertyToID(ShaderPropertyNames._ReplaceMap2);
    public static readonly int _DistortionMap = Shader.PropertyToID(ShaderPropertyNames._DistortionMap);
    public static readonly int _Factor = Shader.PropertyToID(ShaderPropertyNames._Factor);
    public static readonly int _Factor2 = Shader.PropertyToID(ShaderPropertyNames._Factor2);
    public static readonly int _CardTex = Shader.PropertyToID(ShaderPropertyNames._CardTex);
    public static readonly int _NoiseParams = Shader.PropertyToID(ShaderPropertyNames._NoiseParams);
    public static readonly int _ShrinkFactor = Shader.PropertyToID(ShaderPropertyNames._ShrinkFactor);
    public static readonly int _Tint = Shader.PropertyToID(ShaderPropertyNames._Tint);
    public static readonly int _ShadowColor = Shader.PropertyToID(ShaderPropertyNames._ShadowColor);
    /// <summary>
    /// Has no leading underscore, matching the string in ShaderPropertyNames, so it refers to a
    /// different property than an underscored name would.
    /// </summary>
    public static readonly int worldToShadow = Shader.PropertyToID(ShaderPropertyNames.worldToShadow);
    public static readonly int _Stencil = Shader.PropertyToID(ShaderPropertyNames._Stencil);
    public static readonly int _StencilComp = Shader.PropertyToID(ShaderPropertyNames._StencilComp);
    public static readonly int _StencilWriteMask = Shader.PropertyToID(ShaderPropertyNames._StencilWriteMask);
    public static readonly int _BumpAmt = Shader.PropertyToID(ShaderPropertyNames._BumpAmt);
    public static readonly int _FPOW = Shader.PropertyToID(ShaderPropertyNames._FPOW);
    public static readonly int _Angle = Shader.PropertyToID(ShaderPropertyNames._Angle);
    public static readonly int _Amount = Shader.PropertyToID(ShaderPropertyNames._Amount);
    public static readonly int _SpinSpeedOffset = Shader.PropertyToID(ShaderPropertyNames._SpinSpeedOffset);
    public static readonly int _TunnelSpeed = Shader.PropertyToID(ShaderPropertyNames._TunnelSpeed);
    public static readonly int _DarkenAmount = Shader.PropertyToID(ShaderPropertyNames._DarkenAmount);
    public static readonly int _Lightmap = Shader.PropertyToID(ShaderPropertyNames._Lightmap);
    public static readonly int _Threshold = Shader.PropertyToID(ShaderPropertyNames._Threshold);
    public static readonly int _NoiseTex = Shader.PropertyToID(ShaderPropertyNames._NoiseTex);
    public static readonly int _Gap = Shader.PropertyToID(ShaderPropertyNames._Gap);
    public static readonly int _FillColor = Shader.PropertyToID(ShaderPropertyNames._FillColor);
    public static readonly int _GapColor = Shader.PropertyToID(ShaderPropertyNames._GapColor);
}
}
