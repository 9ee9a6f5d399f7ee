using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Marks a [Flags] enum field so the inspector edits it as a set of flags.
	/// </summary>
	public class EnumFlagsAttribute : PropertyAttribute
	{
	}
}
