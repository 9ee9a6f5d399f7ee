/*
 * Bit flags choosing which user info parts to hide, each a distinct power of two.
 */
using System;

namespace Pellabex.Quaneno.Controller
{
	[Flags]
	public enum UserInfoHideFlags
	{
		None									= 0,
		FighterLevel							= 1,
		/// <summary>
		/// Flags combine with bitwise OR, e.g. SoftCurrency | HardCurrency is 2 | 4 = 6.
		/// </summary>
		SoftCurrency							= 1 << 1,
		HardCurrency							= 1 << 2,
		Video									= 1 << 3,
		Settings								= 1 << 4,
		ReducedBar								= 1 << 5,
		RepositionedBar							= 1 << 6,
	}
}
