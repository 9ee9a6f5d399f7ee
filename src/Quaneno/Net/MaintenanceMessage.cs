/*
 * Serializable payload whose only field is a single text message string.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class MaintenanceMessage
	{
		public string message;
	}
}
