// Stand-in for the game's server: PvP matchmaking and the fight server on the same program. Two clients that
// StartMatchmaking are paired; MatchFound{token,host,port} points back here. On the fight connection:
// FightInit -> FightInit, and FightReady{seed,frequency,users} once both are in; both FightReady -> FightStart, then
// FightUpdate at `frequency` Hz relaying the FightTactic ids, until both have left; FightChat and FightEmote go to both;
// FightComplete settles the result once (the first report counts) and answers each fighter. A fighter whose connection
// dropped comes back with the same FightInit and gets FightInitSync{seed,frequency,frame,users with their tactics by tick}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public class Fight
	{
		public int Id;
		public int Seed;
		public int Frequency;
		public JObject[] Users = new JObject[2];
		public string[] Tokens = new string[2];
		public Session[] Sessions = new Session[2];
		public bool[] Ready = new bool[2];
		public List<string>[] Pending = { new List<string>(), new List<string>() };
		public JArray[] History = { new JArray(), new JArray() };
		public JArray FightUsers;
		public int Tick;
		public Timer Timer;
		public JObject Outcome;
		public string CreationDate;
		/// <summary>The tournament fight this fight plays (null for PvP) and who watches it.</summary>
		public JObject Tournament;
		public List<Session> Observers = new List<Session>();

		public int IndexOf(Session s) => Array.IndexOf(Sessions, s);
	}

	public partial class Server
	{
		readonly List<Session> matchmaking = new List<Session>();
		readonly Dictionary<int, Fight> fights = new Dictionary<int, Fight>();
		int nextFightId = 1;

		/// <summary>Milliseconds between FightUpdate ticks; 0 keeps real time (1000 / frequency). Tests set it lower.</summary>
		public int FightTickInterval;

		void RegisterFight()
		{
			handlers[ClientCommand.StartMatchmaking] = (s, r) => {
				Session other = matchmaking.FirstOrDefault(m => m.User != s.User);
				if (other == null) {
					if (!matchmaking.Contains(s)) matchmaking.Add(s);
					return null;
				}
				matchmaking.Remove(other);
				var fight = new Fight { Id = nextFightId++, Seed = Random.Next(), Frequency = (int)Config["fightFrequency"], CreationDate = Now() };
				fight.Users[0] = other.User;
				fight.Users[1] = s.User;
				fights[fight.Id] = fight;
				for (int i = 0; i < 2; i++) {
					fight.Tokens[i] = Guid.NewGuid().ToString();
					(i == 0 ? other : s).Send(Message(ServerCommand.MatchFound, new JObject { ["token"] = fight.Tokens[i], ["host"] = "127.0.0.1", ["port"] = Port }));
				}
				return null;
			};
			handlers[ClientCommand.CancelMatchmaking] = (s, r) => {
				matchmaking.Remove(s);
				return Ack(ClientCommand.CancelMatchmaking);
			};
			handlers[ClientCommand.FightInit] = (s, r) => {
				Fight fight = fights.Values.FirstOrDefault(f => f.Tokens.Contains((string)r["token"]));
				int i = fight == null ? -1 : Array.IndexOf(fight.Tokens, (string)r["token"]);
				if (i < 0 || (int)fight.Users[i]["id"] != (int?)r["id"] || (string)fight.Users[i]["uid"] != (string)r["uid"]) return Error(ClientCommand.FightInit, ServerError.Command);
				Join(s, fight, i);
				return null;
			};
			handlers[ClientCommand.FightReady] = (s, r) => {
				Fight fight = s.Fight;
				if (fight == null) return Error(ClientCommand.FightReady, ServerError.Flow);
				fight.Ready[fight.IndexOf(s)] = true;
				if (fight.Ready.All(x => x) && fight.Timer == null) {
					Broadcast(fight, Message(ServerCommand.FightStart));
					fight.Timer = new Timer(_ => SendTick(fight), null, 0, FightTickInterval > 0 ? FightTickInterval : 1000 / fight.Frequency);
				}
				return null;
			};
			handlers[ClientCommand.FightTactic] = (s, r) => {
				Fight fight = s.Fight;
				if (fight == null || Tactic(s.User, (string)r["id"]) == null) return Error(ClientCommand.FightTactic, ServerError.Command);
				fight.Pending[fight.IndexOf(s)].Add((string)r["id"]);
				return null;
			};
			handlers[ClientCommand.FightChat] = (s, r) => {
				if (s.Fight == null) return Error(ClientCommand.FightChat, ServerError.Flow);
				Broadcast(s.Fight, Message(ServerCommand.FightChat, new JObject { ["isObserver"] = false, ["userId"] = s.User["id"],
					["rank"] = s.User["fighter"]["rank"], ["name"] = s.User["name"], ["message"] = r["message"] }));
				return null;
			};
			handlers[ClientCommand.FightEmote] = (s, r) => {
				if (s.Fight == null) return Error(ClientCommand.FightEmote, ServerError.Flow);
				Broadcast(s.Fight, Message(ServerCommand.FightEmote, new JObject { ["userId"] = s.User["id"], ["emoteId"] = r["id"] }));
				return null;
			};
			handlers[ClientCommand.FightComplete] = (s, r) => {
				Fight fight = s.Fight;
				if (fight == null || !(r["results"] is JArray results)) return Error(ClientCommand.FightComplete, ServerError.Command);
				if (fight.Outcome == null) {
					fight.Outcome = Settle(fight, results);
					if (fight.Tournament != null) Record(fight);
					foreach (Session o in fight.Observers) o.Send(Completed(fight, o.User));
				}
				return Completed(fight, s.User);
			};
		}

		/// <summary>
		/// A fighter joins (or rejoins) the fight on this connection: FightInit; back in a running fight, FightInitSync;
		/// the second in, FightReady to all.
		/// </summary>
		void Join(Session s, Fight fight, int i)
		{
			s.User = fight.Users[i];
			s.Fight = fight;
			fight.Sessions[i] = s;
			s.Send(Message(ServerCommand.FightInit));
			if (fight.Timer != null) {
				// A fighter back in a running fight: the tactics of every tick so far, to replay up to this tick.
				var users = new JArray(fight.FightUsers.Select((u, n) => { var c = (JObject)u.DeepClone(); c["tactics"] = fight.History[n].DeepClone(); return c; }));
				s.Send(Message(ServerCommand.FightInitSync, new JObject { ["seed"] = fight.Seed, ["frequency"] = fight.Frequency, ["frame"] = fight.Tick, ["users"] = users }));
			} else if (fight.Sessions.All(x => x != null) && fight.FightUsers == null) {
				fight.FightUsers = new JArray(fight.Users.Select(FightUser));
				Broadcast(fight, Ready(fight));
			}
		}

		JObject Ready(Fight fight) => Message(ServerCommand.FightReady, new JObject { ["seed"] = fight.Seed, ["frequency"] = fight.Frequency, ["users"] = fight.FightUsers });

		/// <summary>FightComplete for a fighter (its rewards) or an observer (none): the settled rounds, and the fighters and the user as they are now.</summary>
		JObject Completed(Fight fight, JObject user)
		{
			var mine = (JObject)fight.Outcome["user" + Array.IndexOf(fight.Users, user)];
			return Message(ServerCommand.FightComplete, new JObject { ["validated"] = true, ["saved"] = true, ["results"] = fight.Outcome["results"],
				["users"] = new JArray(fight.Users.Select(FightUser)), ["user"] = Public(user), ["rewards"] = mine?["rewards"] ?? new JArray(),
				["victoryRewardPoints"] = user["fighter"]["victoryRewardPoints"], ["victoryRewardDate"] = mine?["victoryRewardDate"] });
		}

		/// <summary>A matchmaking client that leaves is taken out of the queue; a fighter that leaves stops the ticks once both are gone.</summary>
		internal void LeftFight(Session s)
		{
			matchmaking.Remove(s);
			Fight fight = s.Fight;
			if (fight == null) return;
			int i = fight.IndexOf(s);
			if (i >= 0) fight.Sessions[i] = null;
			fight.Observers.Remove(s);
			if (fight.Tournament != null) Broadcast(fight, UserInOut(ServerCommand.FightUserOut, s.User, i < 0));
			if (fight.Sessions.All(x => x == null)) fight.Timer?.Dispose();
		}

		void Broadcast(Fight fight, JObject message)
		{
			foreach (Session s in fight.Sessions.Concat(fight.Observers)) s?.Send(message);
		}

		void SendTick(Fight fight)
		{
			lock (sync) {
				var data = new JArray();
				for (int i = 0; i < 2; i++) {
					if (fight.Pending[i].Count == 0) continue;
					data.Add(new JObject { ["id"] = fight.Users[i]["id"], ["tactics"] = new JArray(fight.Pending[i]) });
					fight.History[i].Add(new JObject { ["frame"] = fight.Tick, ["tactics"] = new JArray(fight.Pending[i]) });
					fight.Pending[i].Clear();
				}
				fight.Tick++;
				Broadcast(fight, Message(ServerCommand.FightUpdate, new JObject { ["data"] = data }));
			}
		}

		/// <summary>FightUserData: the fighter as BasicFighterData with the deck and equipment of its class.</summary>
		JObject FightUser(JObject user)
		{
			var f = (JObject)user["fighter"];
			int c = (int)f["classIndex"];
			var fighter = new JObject();
			foreach (var key in new[] { "id", "classId", "dye0Id", "dye1Id", "xp", "level", "rank", "maxRank", "rankPoints", "elo", "victories", "loses", "draws", "dyes" }) fighter[key] = f[key];
			fighter["tactics"] = new JArray(f["tactics"].Where(t => (int)t["indexes"][c] >= 0).Select(t => new JObject { ["id"] = t["id"], ["level"] = t["level"], ["xp"] = t["xp"], ["index"] = t["indexes"][c] }));
			fighter["equipments"] = new JArray(f["equipments"].Where(t => (int)t["indexes"][c] >= 0).Select(t => new JObject { ["id"] = t["id"], ["level"] = t["level"], ["xp"] = t["xp"], ["index"] = t["indexes"][c] }));
			return new JObject { ["id"] = user["id"], ["name"] = user["name"], ["fighter"] = fighter, ["tactics"] = new JArray() };
		}

		/// <summary>
		/// Counts the round wins (FightRoundResultType: 0 user 0 wins, 1 user 1 wins, 2 draw) and books the fight:
		/// victories/loses/draws, elo and rank points (server.json), the rank's victorySoftCurrency, and a victory crate
		/// every victoryRewardPointsNeeded wins.
		/// </summary>
		JObject Settle(Fight fight, JArray results)
		{
			int wins0 = results.Count(x => (int)x["result"] == 0), wins1 = results.Count(x => (int)x["result"] == 1);
			int winner = wins0 == wins1 ? -1 : wins0 > wins1 ? 0 : 1;
			var outcome = new JObject { ["results"] = results.DeepClone(), ["winner"] = winner, ["history"] = new JArray(fight.History.Select(h => h.DeepClone())) };
			for (int i = 0; i < 2; i++) {
				JObject user = fight.Users[i];
				var f = (JObject)user["fighter"];
				var rewards = new JArray();
				if (winner < 0) f["draws"] = (int)f["draws"] + 1;
				else if (winner == i) {
					f["victories"] = (int)f["victories"] + 1;
					f["elo"] = (int)f["elo"] + (int)Config["eloStep"];
					f["rankPoints"] = (int)f["rankPoints"] + (int)Config["winRankPoints"];
					user["softCurrency"] = Soft(user) + ((int?)Rows("SMRank").FirstOrDefault(x => (int)x["rank"] == (int)f["rank"])?["victorySoftCurrency"] ?? 0);
					f["victoryRewardPoints"] = (int)f["victoryRewardPoints"] + 1;
					string victory = (string)Rows("SMReward").FirstOrDefault(x => (string)x["type"] == "victory")?["id"];
					if ((int)f["victoryRewardPoints"] >= (int)Config["victoryRewardPointsNeeded"] && victory != null) {
						f["victoryRewardPoints"] = 0;
						f["victoryRewardDate"] = Now();
						rewards.Add(GrantReward(user, victory).DeepClone());
					}
				} else {
					f["loses"] = (int)f["loses"] + 1;
					f["elo"] = Math.Max(0, (int)f["elo"] - (int)Config["eloStep"]);
					f["rankPoints"] = Math.Max(0, (int)f["rankPoints"] - (int)Config["loseRankPoints"]);
				}
				f["rank"] = RankForPoints((int)f["rankPoints"]);
				f["maxRank"] = Math.Min((int)f["maxRank"], (int)f["rank"]);
				outcome["user" + i] = new JObject { ["rewards"] = rewards, ["victoryRewardDate"] = string.IsNullOrEmpty((string)f["victoryRewardDate"]) ? fight.CreationDate : f["victoryRewardDate"] };
			}
			return outcome;
		}
	}
}
