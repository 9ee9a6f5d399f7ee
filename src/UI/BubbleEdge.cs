/*
 * Edge flags with one bit each, so Left | Top gives 9.
 */
using System;

namespace Pellabex.UI
{
	[Flags]
	public enum BubbleEdge
	{
		None = 0,
		Left = 1,
		Right = 2,
		Bottom = 4,
		Top = 8
	}
}
