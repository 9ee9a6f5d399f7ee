/*
 * Fighter state bit flags: Standing 1, Crouched 2, Knockeddown 8, Dead 16, Wakeup 32.
 */
using System;

namespace Pellabex.Quaneno.Enjin
{
	[Flags]
	public enum FighterState
	{
		None = 0,
		Standing = 1,
		Crouched = 2,
		Knockeddown = 1 << 3,
		Dead = 1 << 4,
		Wakeup = 1 << 5,
	}
}
