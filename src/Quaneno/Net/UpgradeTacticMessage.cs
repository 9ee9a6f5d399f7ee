/*
 * Serializable payload of integers for soft currency, fighter xp, fighter level and tactic level.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class UpgradeTacticMessage
	{
		public int softCurrency;
		public int fighterXp;
		public int fighterLevel;
		public int tacticLevel;
	}
}
