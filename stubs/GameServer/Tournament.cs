// Stand-in for the game's server: tournaments (server.json "tournament", none when its id is 0), fight replays of
// the PvP fights this server ran, news feed (server.json "feed").
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterTournament()
		{
			handlers[ClientCommand.GetTournament] = (s, r) => Message(ServerCommand.GetTournament, new JObject {
				["tournament"] = Config["tournament"] ?? new JObject { ["id"] = 0 },
				["rewards"] = new JArray(Rewards(s.User).Where(x => (int)x["tournamentId"] != -1)) });
			handlers[ClientCommand.GetTournamentFightHost] = (s, r) => {
				var fight = Config["tournament"]?["fights"]?.FirstOrDefault(f => (int)f["id"] == (int?)r["id"]);
				if (fight == null) return Error(ClientCommand.GetTournamentFightHost, ServerError.Command);
				return Message(ServerCommand.GetTournamentFightHost, new JObject { ["host"] = "127.0.0.1", ["port"] = Port });
			};
			handlers[ClientCommand.GetFight] = (s, r) => Replay(ClientCommand.GetFight, (int?)r["id"] ?? 0);
			handlers[ClientCommand.GetTournamentFight] = (s, r) => Replay(ClientCommand.GetTournamentFight, (int?)r["id"] ?? 0);
			handlers[ClientCommand.GetFeed] = (s, r) => Message(ServerCommand.GetFeed, new JObject { ["feedItems"] = Config["feed"] });
		}

		/// <summary>GetFight: a finished fight with each user's tactics by frame, for playback.</summary>
		JObject Replay(ClientCommand command, int id)
		{
			Fight fight;
			if (!fights.TryGetValue(id, out fight) || fight.Outcome == null) return Error(command, ServerError.Command);
			int winner = (int)fight.Outcome["winner"];
			var users = new JArray();
			for (int i = 0; i < 2; i++) {
				var user = (JObject)fight.FightUsers[i].DeepClone();
				user["tactics"] = new JArray(fight.Outcome["history"][i].SelectMany(h => h["tactics"].Select(t => new JObject { ["frame"] = h["frame"], ["tacticId"] = t })));
				users.Add(user);
			}
			return Message(ServerCommand.GetFight, new JObject { ["seed"] = fight.Seed, ["staticModelVersion"] = Config["staticModelVersion"], ["enjinVersion"] = Config["enjinVersion"],
				["frequency"] = fight.Frequency, ["result"] = winner < 0 ? "DRAW" : winner == 0 ? "WINS0" : "WINS1", ["creationDate"] = fight.CreationDate, ["users"] = users });
		}
	}
}
