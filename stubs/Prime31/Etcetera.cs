// Stand-in for Prime31's Etcetera native Android alert: there is no native dialog here, so the alert is only logged
// and no button is ever reported.
using System;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			Debug.Log("EtceteraAndroid alert (not shown): " + title + ": " + message + " [" + positiveButton + "/" + negativeButton + "]");
		}
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
	}
}
