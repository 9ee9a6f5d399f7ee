using System.Collections.Generic;

namespace Pellabex.DLS
{
	/// <summary>
	/// One call of a registered action: its name, its arguments and optionally the name of an
	/// event parameter whose value is passed on as one more argument.
	/// </summary>
	public class DLSCall
	{
		private string action;
		private object[] args;
		private string eventArg;

		public DLSCall(string action, object[] args, string eventArg)
		{
			this.action = action;
			this.args = args;
			this.eventArg = eventArg;
		}

		public void Call(Dictionary<string, object> eventData)
		{
			DLSManager.CallAction(action, args, eventArg, eventData);
		}
	}
}
