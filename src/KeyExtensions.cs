/*
 * Turns string keys and SMAsset references into localised text, configs, static models and assets.
 * It forwards each one to a static lookup on LocalisationManager, ConfigManager,
 * StaticModelManager or AssetManager.
 */
using Pellabex.Quaneno;
using Pellabex.Assets;
using UnityEngine;

public static class KeyExtensions
{
	#region Strings

	public static string ToLocale(this string input)
	{
		return LocalisationManager.GetLocale(input);
	}

	public static string ToLocale(this string input, params object[] args)
	{
		return LocalisationManager.GetFormattedLocale(input, args);
	}

	#endregion

	#region Objects

	public static T ToConfig<T>(this string input)
	{
		return ConfigManager.GetConfig<T>(input);
	}

	public static T ToStaticModel<T>(this string input) where T : IStaticModel
	{
		return StaticModelManager.GetStaticModelObject<T>(input);
	}

	/// <summary>
	/// Object here is UnityEngine.Object because of the UnityEngine using directive.
	/// </summary>
	public static T ToUnityAsset<T>(this string input) where T : Object
	{
		return AssetManager.GetUnityAsset<T>(input);
	}

	public static T ToAsset<T>(this string input)
	{
		return AssetManager.GetAsset<T>(input);
	}

    /// <summary>
    /// Uses the asset's Id as the key, so a null SMAsset throws NullReferenceException before any
    /// lookup.
    /// </summary>
    public static T ToUnityAsset<T>(this SMAsset input) where T : Object
    {
        return AssetManager.GetUnityAsset<T>(input.Id);
    }

    public static T ToAsset<T>(this SMAsset input)
    {
        return AssetManager.GetAsset<T>(input.Id);
    }

    #endregion
}
