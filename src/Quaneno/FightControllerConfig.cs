/*
 * Plain data holders for a fight: one FightControllerConfig carries the match settings and an
 * array of TeamConfig, and each TeamConfig collects its fighters in an array that grows by one
 * slot per AddFighter call.
 */
using System;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.DLS;
using Pellabex.Quaneno;

namespace Pellabex.Quaneno
{
	public class FightControllerConfig
	{
		public bool userAtLeft;
		public object customData;
		public int seed;
		public string host;
		public int port;
		public bool tournament;
		public int id; // Tournament ID or Duel ID
		public string token;
		public TeamConfig[] teams;
		public bool cooperative;
		public bool observer;
        public bool training;
		public string arenaId = "arena_market";
		public SMMapNode mapNode;
		public ScrollerNode scrollerNode;
		public string dls;
	}

	public class TeamConfig
	{
		public int teamId;
		public int teamIndex;
		public FighterConfig[] fighters;

		public TeamConfig (int teamId, int teamIndex)
		{
			this.teamId = teamId;
			this.teamIndex = teamIndex;
			fighters = new FighterConfig[0];
		}
		public void AddFighter (FighterConfig fighterConfig)
		{
			// Grows the array by exactly one slot and stores the new fighter last, so fighters
			// keeps insertion order, starting from the empty array set in the constructor.
			Array.Resize (ref fighters, fighters.Length + 1);
			fighters [fighters.Length - 1] = fighterConfig;
		}
	}
}
