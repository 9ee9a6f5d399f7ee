/*
 * Serializable payload holding an unlock end date kept as an unparsed string.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class UnlockRewardMessage
	{
		public string unlockEndDate;
	}
}
