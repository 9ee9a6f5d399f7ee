/*
 * Serializable payload whose only field is an integer version number.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class RefreshStaticModelMessage
	{
		public int version;
	}
}
