// Stand-in for the game's server: guilds (search, view, create, join, leave, transfer, kick), guild chat pushed to
// the members online (lines "unixMs~userId~name~rank~text"; "/join" answers the log), tactic requests and donations.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		readonly Dictionary<int, JObject> guilds = new Dictionary<int, JObject>();
		int nextGuildId = 1;
		static readonly string[] GuildFields = { "name", "description", "open", "minimumRank", "badgeBackground", "badgeForeground", "badgeBackgroundDye0", "badgeBackgroundDye1", "badgeForegroundDye" };

		void RegisterGuilds()
		{
			handlers[ClientCommand.GetUserGuild] = (s, r) => {
				JObject guild = UserGuild(s.User);
				return Message(ServerCommand.GetUserGuild, new JObject { ["hasGuild"] = guild != null, ["guild"] = guild != null ? GuildData(guild) : new JObject(), ["users"] = GuildUsers(guild) });
			};
			handlers[ClientCommand.GetGuilds] = (s, r) => {
				string query = ((string)r["query"] ?? "").Trim();
				return Message(ServerCommand.GetGuilds, new JObject { ["guilds"] = new JArray(guilds.Values
					.Where(g => ((string)g["name"]).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).Select(GuildData)) });
			};
			handlers[ClientCommand.GetGuild] = (s, r) => {
				JObject guild;
				if (!guilds.TryGetValue((int)r["id"], out guild)) return Error(ClientCommand.GetGuild, ServerError.Command);
				return GuildReply(ServerCommand.GetGuild, guild);
			};
			handlers[ClientCommand.CreateGuild] = (s, r) => {
				int cost = (int)Config["guildCreateSoftCurrency"];
				if (UserGuild(s.User) != null || string.IsNullOrWhiteSpace((string)r["name"]) || cost > Soft(s.User)
					|| guilds.Values.Any(g => string.Equals((string)g["name"], ((string)r["name"]).Trim(), StringComparison.OrdinalIgnoreCase)))
					return Error(ClientCommand.CreateGuild, ServerError.Flow);
				s.User["softCurrency"] = Soft(s.User) - cost;
				var guild = new JObject { ["id"] = nextGuildId++, ["_members"] = new JArray(), ["_log"] = new JArray() };
				foreach (string key in GuildFields) guild[key] = r[key];
				guild["name"] = ((string)r["name"]).Trim();
				guilds[(int)guild["id"]] = guild;
				Join(s.User, guild, "OWNER");
				var reply = GuildReply(ServerCommand.CreateGuild, guild);
				reply["softCurrency"] = Soft(s.User);
				return reply;
			};
			handlers[ClientCommand.JoinGuild] = (s, r) => {
				JObject guild;
				if (UserGuild(s.User) != null || !guilds.TryGetValue((int)r["id"], out guild) || !(bool)guild["open"]
					|| (int)s.User["fighter"]["rank"] > (int)guild["minimumRank"] || ((JArray)guild["_members"]).Count >= (int)Config["guildMaxUsers"])
					return Error(ClientCommand.JoinGuild, ServerError.Flow);
				Join(s.User, guild, "MEMBER");
				return GuildReply(ServerCommand.JoinGuild, guild);
			};
			handlers[ClientCommand.LeaveGuild] = (s, r) => {
				JObject guild = UserGuild(s.User);
				if (guild == null) return Error(ClientCommand.LeaveGuild, ServerError.Flow);
				Leave(s.User, guild);
				return Ack(ClientCommand.LeaveGuild);
			};
			handlers[ClientCommand.TransferGuild] = (s, r) => {
				JObject guild = UserGuild(s.User);
				JObject other;
				if (guild == null || (string)s.User["_guildRole"] != "OWNER" || !Users.TryGetValue((int)r["id"], out other) || UserGuild(other) != guild)
					return Error(ClientCommand.TransferGuild, ServerError.Flow);
				// The owner hands the guild over and stays in it as a member.
				other["_guildRole"] = "OWNER";
				s.User["_guildRole"] = "MEMBER";
				return GuildReply(ServerCommand.TransferGuild, guild);
			};
			handlers[ClientCommand.KickFromGuild] = (s, r) => {
				JObject guild = UserGuild(s.User);
				JObject other;
				if (guild == null || (string)s.User["_guildRole"] != "OWNER" || !Users.TryGetValue((int)r["id"], out other) || other == s.User || UserGuild(other) != guild)
					return Error(ClientCommand.KickFromGuild, ServerError.Flow);
				Leave(other, guild);
				return GuildReply(ServerCommand.KickFromGuild, guild);
			};
			handlers[ClientCommand.GuildChat] = (s, r) => {
				JObject guild = UserGuild(s.User);
				string text = (string)r["message"];
				if (guild == null || string.IsNullOrEmpty(text)) return Error(ClientCommand.GuildChat, ServerError.Flow);
				if (text == "/join" || text == "/leave")
					return Message(ServerCommand.GuildChat, new JObject { ["message"] = text, ["users"] = ChatUsers(guild), ["log"] = guild["_log"].DeepClone() });
				string line = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "~" + s.User["id"] + "~" + s.User["name"] + "~" + s.User["fighter"]["rank"] + "~" + text;
				((JArray)guild["_log"]).Add(line);
				var push = Message(ServerCommand.GuildChat, new JObject { ["message"] = line });
				foreach (Session other in OnlineMembers(guild).Where(o => o != s)) other.Send(push);
				return push;
			};
			handlers[ClientCommand.RequestGuildTactic] = (s, r) => {
				JObject guild = UserGuild(s.User);
				JObject rarity = Row("SMTacticRarity", (string)Row("SMTactic", (string)r["id"])?["rarity"]);
				var next = (string)s.User["_nextRequestTacticDate"];
				if (guild == null || rarity == null || Tactic(s.User, (string)r["id"]) == null || next != null && DateTime.Parse(next).ToUniversalTime() > DateTime.UtcNow)
					return Error(ClientCommand.RequestGuildTactic, ServerError.Flow);
				s.User["_request"] = new JObject { ["tacticId"] = r["id"], ["totalXp"] = rarity["guildTacticRequestXp"], ["xp"] = rarity["guildTacticRequestXp"], ["date"] = Now() };
				s.User["_nextRequestTacticDate"] = Now((int)Config["guildRequestCoolDownSeconds"]);
				return Ack(ClientCommand.RequestGuildTactic);
			};
			handlers[ClientCommand.DonateGuildTactic] = (s, r) => {
				JObject guild = UserGuild(s.User);
				JObject other;
				Users.TryGetValue((int?)r["userId"] ?? 0, out other);
				var request = other?["_request"] as JObject;
				JObject own = Tactic(s.User, (string)r["tacticId"]);
				int xp = (int?)r["tacticXp"] ?? 0;
				JObject rarity = Row("SMTacticRarity", (string)Row("SMTactic", (string)r["tacticId"])?["rarity"]);
				if (guild == null || other == s.User || UserGuild(other) != guild || request == null || (string)request["tacticId"] != (string)r["tacticId"]
					|| own == null || rarity == null || xp < 1 || xp > (int)own["xp"] || xp > (int)request["xp"])
					return Error(ClientCommand.DonateGuildTactic, ServerError.Flow);
				own["xp"] = (int)own["xp"] - xp;
				request["xp"] = (int)request["xp"] - xp;
				((JArray)(other["_donations"] ?? (other["_donations"] = new JArray()))).Add(new JObject { ["tacticId"] = r["tacticId"], ["tacticXp"] = xp, ["donorUserName"] = s.User["name"] });
				s.User["_donated"] = ((int?)s.User["_donated"] ?? 0) + xp;
				s.User["softCurrency"] = Soft(s.User) + (int)rarity["guildTacticDonationSoftCurrency"] * xp;
				AddFighterXp(s.User, this, (int)rarity["guildTacticDonationXp"] * xp);
				return Message(ServerCommand.DonateGuildTactic, new JObject { ["userId"] = other["id"], ["tacticId"] = r["tacticId"], ["tacticXp"] = own["xp"],
					["softCurrency"] = Soft(s.User), ["xp"] = s.User["fighter"]["xp"], ["level"] = s.User["fighter"]["level"],
					["requestedTacticXp"] = request["xp"], ["donatedTacticXp"] = s.User["_donated"] });
			};
			handlers[ClientCommand.AcceptGuildTacticDonations] = (s, r) => {
				var donations = (JArray)(s.User["_donations"] ?? new JArray());
				foreach (JObject d in donations) GiveTactic(s.User, (string)d["tacticId"], (int)d["tacticXp"]);
				s.User["_donations"] = new JArray();
				return Message(ServerCommand.AcceptGuildTacticDonations, new JObject { ["donations"] = donations });
			};
		}

		internal JObject UserGuild(JObject user)
		{
			JObject guild = null;
			return user?["_guildId"] != null && guilds.TryGetValue((int)user["_guildId"], out guild) ? guild : null;
		}

		IEnumerable<JObject> Members(JObject guild) => guild["_members"].Select(id => Users[(int)id]);

		IEnumerable<Session> OnlineMembers(JObject guild)
		{
			lock (sync) return sessions.Where(x => x.User != null && UserGuild(x.User) == guild).ToList();
		}

		int GuildElo(JObject guild) => Members(guild).Sum(u => (int)u["fighter"]["elo"]);

		internal JObject GuildData(JObject guild)
		{
			var data = Public(guild);
			data["userCount"] = ((JArray)guild["_members"]).Count;
			data["rank"] = guilds.Values.Count(g => GuildElo(g) > GuildElo(guild)) + 1;
			return data;
		}

		JArray GuildUsers(JObject guild)
		{
			return new JArray(guild == null ? new JObject[0] : Members(guild).Select(u => new JObject { ["id"] = u["id"], ["name"] = u["name"], ["role"] = u["_guildRole"],
				["donated"] = (int?)u["_donated"] ?? 0, ["level"] = u["fighter"]["level"], ["rank"] = u["fighter"]["rank"] }));
		}

		JArray ChatUsers(JObject guild)
		{
			return new JArray(Members(guild).Select(u => {
				var request = u["_request"] as JObject;
				return new JObject { ["userId"] = u["id"], ["userName"] = u["name"], ["fighterRank"] = u["fighter"]["rank"], ["role"] = u["_guildRole"],
					["requestedTacticId"] = request?["tacticId"] ?? "", ["requestedTacticTotalXp"] = request?["totalXp"] ?? 0, ["requestedTacticXp"] = request?["xp"] ?? 0,
					["requestedTacticDate"] = request?["date"] ?? "", ["nextRequestTacticDate"] = u["_nextRequestTacticDate"] ?? "" };
			}));
		}

		JObject GuildReply(ServerCommand command, JObject guild) => Message(command, new JObject { ["guild"] = GuildData(guild), ["users"] = GuildUsers(guild) });

		void Join(JObject user, JObject guild, string role)
		{
			((JArray)guild["_members"]).Add((int)user["id"]);
			user["_guildId"] = guild["id"];
			user["_guildRole"] = role;
		}

		/// <summary>Takes the user out; an owner leaving hands the guild to the next member, and an empty guild closes.</summary>
		void Leave(JObject user, JObject guild)
		{
			((JArray)guild["_members"]).Where(id => (int)id == (int)user["id"]).ToList().ForEach(id => id.Remove());
			bool owner = (string)user["_guildRole"] == "OWNER" && !Members(guild).Any(u => (string)u["_guildRole"] == "OWNER");
			user.Remove("_guildId");
			user.Remove("_guildRole");
			user.Remove("_request");
			if (!Members(guild).Any()) guilds.Remove((int)guild["id"]);
			else if (owner) Members(guild).First()["_guildRole"] = "OWNER";
		}
	}
}
