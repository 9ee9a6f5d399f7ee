/*
 * Holds shader keyword strings as shared values, so code that enables or disables keywords uses
 * one spelling instead of repeating literals.
 */
using UnityEngine;

namespace Pellabex.Utils
{
public static class ShaderKeywords
{
    public static readonly string RIM_LIGHT = "RIM_LIGHT";
    public static readonly string COLORISE = "COLORISE";
    /// <summary>
    /// COLORISE and COLOURISE_ON are separate strings with different spellings and cannot be
    /// swapped for each other.
    /// </summary>
    public static readonly string COLOURISE_ON = "COLOURISE_ON";
    public static readonly string NOISE_ON = "NOISE_ON";
    public static readonly string SHRINK_ON = "SHRINK_ON";
    public static readonly string PLANE_SHADOW_OFF = "PLANE_SHADOW_OFF";
    public static readonly string USE_SECOND_MAP = "USE_SECOND_MAP";
    public static readonly string DARKEN_ON = "DARKEN_ON";
    /// <summary>
    /// Unlike the other entries, this value begins with an underscore, so the field name does not
    /// match the string.
    /// </summary>
    public static readonly string CARD_ON = "_CARD_ON";
    public static readonly string SPECIAL_GLOW_ON = "SPECIAL_GLOW_ON";
    public static readonly string LAMBERT_LIGHTING = "LAMBERT_LIGHTING";
    public static readonly string GLOBAL_AMBIENT_OCCLUSION = "GLOBAL_AMBIENT_OCCLUSION";
    public static readonly string SPECULAR_MAP = "SPECULAR_MAP";
    public static readonly string AMBIENT_OCCLUSION = "AMBIENT_OCCLUSION";
    public static readonly string DEATH_FADE_ON = "DEATH_FADE_ON";
    public static readonly string SILHOUETTE = "SILHOUETTE";
}
}
