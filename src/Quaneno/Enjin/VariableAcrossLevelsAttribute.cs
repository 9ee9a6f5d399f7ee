/*
 * Marker attribute with no members or data of its own.
 */
using System;

namespace Pellabex.Quaneno.Enjin
{
	public class VariableAcrossLevelsAttribute : Attribute
	{
		public VariableAcrossLevelsAttribute()
		{
		}
	}
}
