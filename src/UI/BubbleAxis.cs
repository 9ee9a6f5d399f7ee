/*
 * Axis flags that combine bitwise: Horizontal | Vertical gives 3, and None gives 0.
 */
using System;

namespace Pellabex.UI
{
	[Flags]
	public enum BubbleAxis
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2
	}
}
