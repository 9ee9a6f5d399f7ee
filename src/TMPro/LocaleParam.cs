/*
 * Wraps a string that is either literal text or a locale key, and GetText returns it unchanged or
 * looks it up through LocalisationManager.GetLocale.
 */
namespace TMPro
{
	using UnityEngine;

	public class LocaleParam 
	{
		string val;
		bool isLocale;
		public LocaleParam(string val, bool isLocale)
		{
			this.val = val;
			this.isLocale = isLocale;
		}

		public LocaleParam(string val)
		{
			this.isLocale = false;
			this.val = val;
		}

		public string GetText()
		{
			return isLocale ? Pellabex.Quaneno.LocalisationManager.GetLocale(val) : val;
		}
	}
}
