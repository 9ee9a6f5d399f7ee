/*
 * Keeps the text component passed to init and, when destroyed, calls its
 * LMChangeLanguageEventunregister if one was set.
 */
namespace TMPro {
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.EventSystems;
	
	

	public class TMP_Locale_Events : MonoBehaviour
	{
		TMP_Text text;
		public void init(TMP_Text text )
		{
			this.text = text;
		}
		protected void OnDestroy() {
			if (text != null) {
				text.LMChangeLanguageEventunregister ();
			}
		}
	}
	
}
