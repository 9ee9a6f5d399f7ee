// Stand-in for the game's server: leaderboards of the users and guilds it holds, best first.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterLeaderboards()
		{
			handlers[ClientCommand.GetTopWorldLeaderboard] = (s, r) => Board(ServerCommand.GetTopWorldLeaderboard, "users", Users.Values);
			handlers[ClientCommand.GetTopRegionLeaderboard] = (s, r) => Board(ServerCommand.GetTopRegionLeaderboard, "users", Users.Values.Where(u => (string)u["worldRegion"] == (string)s.User["worldRegion"]));
			handlers[ClientCommand.GetLeagueLeaderboard] = (s, r) => Board(ServerCommand.GetLeagueLeaderboard, "rankUsers", Users.Values.Where(u => (int)u["fighter"]["rank"] == (int)s.User["fighter"]["rank"]));
			handlers[ClientCommand.GetHallOfFame] = (s, r) => Board(ServerCommand.GetHallOfFame, "users", Users.Values.Where(u => (int)u["fighter"]["victories"] > 0));
			handlers[ClientCommand.GetTopGuildLeaderboard] = (s, r) => Message(ServerCommand.GetTopGuildLeaderboard, new JObject {
				["offset"] = 0, ["userGuildId"] = (int?)s.User["_guildId"] ?? -1,
				["guilds"] = new JArray(guilds.Values.Select(g => { var row = GuildData(g); row["elo"] = GuildElo(g); return row; })
					.OrderByDescending(g => (int)g["elo"]).Take((int)Config["leaderboardSize"])) });
		}

		JObject Board(ServerCommand command, string field, IEnumerable<JObject> users)
		{
			var rows = users.Where(u => !string.IsNullOrEmpty((string)u["name"]))
				.OrderByDescending(u => (int)u["fighter"]["rankPoints"]).ThenByDescending(u => (int)u["fighter"]["elo"]).Take((int)Config["leaderboardSize"])
				.Select(u => {
					var f = u["fighter"];
					var row = new JObject { ["name"] = u["name"], ["id"] = u["id"], ["rank"] = f["rank"], ["elo"] = f["elo"], ["victories"] = f["victories"],
						["loses"] = f["loses"], ["draws"] = f["draws"], ["rankPoints"] = f["rankPoints"], ["guildName"] = "" };
					JObject guild = UserGuild(u);
					if (guild != null) {
						row["guildName"] = guild["name"];
						foreach (var key in new[] { "badgeBackground", "badgeForeground", "badgeBackgroundDye0", "badgeBackgroundDye1", "badgeForegroundDye" }) row[key] = guild[key];
					}
					return row;
				});
			return Message(command, new JObject { ["offset"] = 0, [field] = new JArray(rows) });
		}
	}
}
