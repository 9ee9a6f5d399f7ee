/*
 * Serializable record of a type name, an id, and one property name/value pair.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class ExperimentData
	{
		public string typeName;
		
		public string id;

		public string propertyName;

		public string propertyValue;
	}
}
