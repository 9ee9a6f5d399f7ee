// Stand-in for the game's server: tournaments (Config "tournament", none when absent or its id is 0), fight replays of
// the PvP fights this server ran and of the tournament's finished fights, news feed (server.json "feed").
// A tournament fight holds what the client's TournamentFightData reads; a finished one (resolution DEFAULT) also its
// recording: "seed", "result" (WINS0/WINS1/DRAW) and "tactics" (per fighter, [{frame, tacticId}] by tick).
// A live one (UNDEFINED) is played on the fight server: TournamentFightInit{id,uid,fightId} joins its two fighters as a
// PvP fight joins them (the fight server's fight is named by the tournament fight's token); anyone else watches it.
// Everyone in it hears FightUserIn/FightUserOut of who comes and goes; when it is settled it gets the recording above.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterTournament()
		{
			handlers[ClientCommand.GetTournament] = (s, r) => {
				GrantTournamentPrize(s.User);
				return Message(ServerCommand.GetTournament, new JObject { ["tournament"] = TournamentData(),
					["rewards"] = new JArray(Rewards(s.User).Where(x => (int)x["tournamentId"] != -1)) });
			};
			handlers[ClientCommand.GetTournamentFightHost] = (s, r) => {
				if (TournamentFight((int?)r["id"]) == null) return Error(ClientCommand.GetTournamentFightHost, ServerError.Command);
				return Message(ServerCommand.GetTournamentFightHost, new JObject { ["host"] = "127.0.0.1", ["port"] = Port });
			};
			handlers[ClientCommand.TournamentFightInit] = (s, r) => {
				JObject tf = TournamentFight((int?)r["fightId"]), user;
				if (tf == null || (string)tf["resolution"] != "UNDEFINED" || !Users.TryGetValue((int?)r["id"] ?? 0, out user) || (string)user["uid"] != (string)r["uid"])
					return Error(ClientCommand.TournamentFightInit, ServerError.Command);
				Fight fight = fights.Values.FirstOrDefault(f => f.Tournament == tf);
				if (fight == null) {
					fight = new Fight { Id = nextFightId++, Seed = Random.Next(), Frequency = (int)Config["fightFrequency"], CreationDate = Now(), Tournament = tf };
					for (int n = 0; n < 2; n++) {
						fight.Users[n] = UserByFighter((int)tf["fighter" + n + "Id"]);
						fight.Tokens[n] = (string)tf["token"];
					}
					fights[fight.Id] = fight;
				}
				int i = Array.IndexOf(fight.Users, user);
				if (i >= 0) Join(s, fight, i);
				else {
					s.User = user;
					s.Fight = fight;
					fight.Observers.Add(s);
					s.Send(Message(ServerCommand.FightInit));
					if (fight.FightUsers != null) s.Send(Ready(fight));
					if (fight.Timer != null) s.Send(Message(ServerCommand.FightStart));
				}
				Broadcast(fight, UserInOut(ServerCommand.FightUserIn, user, i < 0));
				foreach (Session other in fight.Sessions.Where(x => x != null && x != s)) s.Send(UserInOut(ServerCommand.FightUserIn, other.User, false));
				return null;
			};
			handlers[ClientCommand.GetFight] = (s, r) => Replay(ClientCommand.GetFight, (int?)r["id"] ?? 0);
			handlers[ClientCommand.GetTournamentFight] = (s, r) => TournamentReplay((int?)r["id"]);
			handlers[ClientCommand.GetFeed] = (s, r) => Message(ServerCommand.GetFeed, new JObject { ["feedItems"] = Config["feed"] });
		}

		JObject Tournament => Config["tournament"] as JObject;

		JObject TournamentFight(int? id) => Tournament?["fights"]?.Children<JObject>().FirstOrDefault(f => (int)f["id"] == id);

		JObject UserByFighter(int fighterId) => Users.Values.FirstOrDefault(u => (int)u["fighter"]["id"] == fighterId);

		/// <summary>The tournament as the client reads it: each fight's names, ranks and levels from its fighters now.</summary>
		JObject TournamentData()
		{
			if (Tournament == null) return new JObject { ["id"] = 0 };
			var data = (JObject)Tournament.DeepClone();
			foreach (JObject fight in data["fights"] ?? new JArray()) {
				fight.Remove("seed"); fight.Remove("result"); fight.Remove("tactics");
				for (int i = 0; i < 2; i++) {
					JObject user = UserByFighter((int?)fight["fighter" + i + "Id"] ?? 0);
					if (user == null) continue;
					fight["userName" + i] = user["name"];
					fight["fighterRank" + i] = user["fighter"]["rank"];
					fight["fighterLevel" + i] = user["fighter"]["level"];
				}
			}
			return data;
		}

		/// <summary>
		/// Once the tournament is resolved, each fighter in it gets the prize of their placing once: rewards[level + 2] for
		/// the last fight they reached, the finals' winner rewards[0] and runner-up rewards[1] (as the client's prize shows).
		/// </summary>
		void GrantTournamentPrize(JObject user)
		{
			JObject t = Tournament;
			if (t == null || (bool?)t["resolved"] != true) return;
			var granted = (JArray)(user["_tournaments"] ?? (user["_tournaments"] = new JArray()));
			int fighterId = (int)user["fighter"]["id"], id = (int)t["id"];
			var fight = t["fights"].OrderBy(f => (int)f["index"]).FirstOrDefault(f => (int)f["fighter0Id"] == fighterId || (int)f["fighter1Id"] == fighterId);
			if (fight == null || granted.Any(x => (int)x == id)) return;
			int placing = (int)fight["level"] + 2;
			if ((int)fight["level"] == 0) placing = (int?)t["winnerFighterId"] == fighterId ? 0 : 1;
			string prize = placing < (t["rewards"]?.Count() ?? 0) ? (string)t["rewards"][placing] : null;
			granted.Add(id);
			if (prize != null) GrantReward(user, prize, id);
		}

		/// <summary>GetTournamentFight: a finished tournament fight's recording, with its fighters as the server holds them.</summary>
		JObject TournamentReplay(int? id)
		{
			JObject fight = TournamentFight(id);
			if (fight == null || (string)fight["resolution"] != "DEFAULT" || !(fight["tactics"] is JArray tactics)) return Error(ClientCommand.GetTournamentFight, ServerError.Command);
			var users = new JArray();
			for (int i = 0; i < 2; i++) {
				JObject user = UserByFighter((int)fight["fighter" + i + "Id"]);
				if (user == null) return Error(ClientCommand.GetTournamentFight, ServerError.Command);
				JObject fightUser = FightUser(user);
				fightUser["tactics"] = tactics[i].DeepClone();
				users.Add(fightUser);
			}
			return Message(ServerCommand.GetFight, new JObject { ["seed"] = fight["seed"], ["staticModelVersion"] = Config["staticModelVersion"], ["enjinVersion"] = Config["enjinVersion"],
				["frequency"] = Config["fightFrequency"], ["result"] = fight["result"], ["creationDate"] = fight["startDate"], ["users"] = users });
		}

		/// <summary>FightUserIn/FightUserOut: a user of a tournament fight as the lobby shows it.</summary>
		JObject UserInOut(ServerCommand command, JObject user, bool observer)
		{
			var f = FightUser(user)["fighter"];
			return Message(command, new JObject { ["userId"] = user["id"], ["name"] = user["name"], ["fighterId"] = f["id"], ["classId"] = f["classId"],
				["equipments"] = f["equipments"], ["dye0Id"] = f["dye0Id"], ["dye1Id"] = f["dye1Id"], ["isObserver"] = observer });
		}

		/// <summary>A settled tournament fight is resolved with its recording, for its replay.</summary>
		void Record(Fight fight)
		{
			int winner = (int)fight.Outcome["winner"];
			fight.Tournament["resolution"] = "DEFAULT";
			fight.Tournament["seed"] = fight.Seed;
			fight.Tournament["result"] = winner < 0 ? "DRAW" : "WINS" + winner;
			fight.Tournament["tactics"] = new JArray(fight.Outcome["history"].Select(Recording));
		}

		/// <summary>One fighter's tactics by tick as a recording: [{frame, tacticId}].</summary>
		static JArray Recording(JToken history) => new JArray(history.SelectMany(h => h["tactics"].Select(t => new JObject { ["frame"] = h["frame"], ["tacticId"] = t })));

		/// <summary>GetFight: a finished fight with each user's tactics by frame, for playback.</summary>
		JObject Replay(ClientCommand command, int id)
		{
			Fight fight;
			if (!fights.TryGetValue(id, out fight) || fight.Outcome == null) return Error(command, ServerError.Command);
			int winner = (int)fight.Outcome["winner"];
			var users = new JArray();
			for (int i = 0; i < 2; i++) {
				var user = (JObject)fight.FightUsers[i].DeepClone();
				user["tactics"] = Recording(fight.Outcome["history"][i]);
				users.Add(user);
			}
			return Message(ServerCommand.GetFight, new JObject { ["seed"] = fight.Seed, ["staticModelVersion"] = Config["staticModelVersion"], ["enjinVersion"] = Config["enjinVersion"],
				["frequency"] = fight.Frequency, ["result"] = winner < 0 ? "DRAW" : winner == 0 ? "WINS0" : "WINS1", ["creationDate"] = fight.CreationDate, ["users"] = users });
		}
	}
}
