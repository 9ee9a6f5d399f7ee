/*
 * Condition tested against an event's string-keyed data, returning whether it holds.
 */
using System.Collections.Generic;

namespace Pellabex.DLS
{
	public interface IDLSCondition
	{
		bool Check (Dictionary<string, object> eventData);
	}
}
