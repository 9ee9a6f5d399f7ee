/*
 * Stores one flag assignment and applies it through DLSManager.SetFlag when Set is called, logging
 * it if DLSManager.LogEnabled is set.
 */
using UnityEngine;

namespace Pellabex.DLS
{
	public class DLSFlagSet
	{
		string flag;
		object value;
		bool persistent;

		public DLSFlagSet(string flag, object value, bool persistent)
		{
			this.flag = flag;
			this.value = value;
			this.persistent = persistent;
		}

		public void Set()
		{
			DLSManager.SetFlag(flag, value, persistent);

			if (DLSManager.LogEnabled)
			{
				Debug.Log(string.Format("DLSFlagSet.Set Flag: {0} set to: {1}, persistent: {2}", flag, value, persistent));
			}
		}
	}
}
