// Stand-in for the game's server: accounts, login, name, inbox, ping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		/// <summary>Every user the server holds, by id.</summary>
		public readonly Dictionary<int, JObject> Users = new Dictionary<int, JObject>();
		int nextUserId = 1;

		/// <summary>The user a new account starts as (new_user.json beside the program).</summary>
		static JObject NewUserTemplate()
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "new_user.json")));
		}

		void RegisterAccount()
		{
			handlers[ClientCommand.GameFirstInit] = (s, r) => Login(s, CreateUser(r));
			handlers[ClientCommand.GameInit] = (s, r) => {
				JObject user;
				if (!Users.TryGetValue((int)r["id"], out user) || (string)user["uid"] != (string)r["uid"]) return Error(ClientCommand.GameInit, ServerError.Command);
				return Login(s, user);
			};
			handlers[ClientCommand.GamePlatformInit] = (s, r) => Login(s, FindByPlatform((string)r["platformUserId"]) ?? CreateUser(r));
			handlers[ClientCommand.CheckUserPlatformCredentials] = (s, r) => {
				JObject user = FindByPlatform((string)r["id"]);
				return Message(ServerCommand.CheckUserPlatformCredentials, new JObject {
					["hasUser"] = user != null, ["id"] = user != null ? (int)user["id"] : 0,
					["uid"] = user?["uid"], ["name"] = user?["name"] });
			};
			handlers[ClientCommand.SetUserName] = (s, r) => {
				if (s.User == null || string.IsNullOrWhiteSpace((string)r["name"])) return Error(ClientCommand.SetUserName, ServerError.Command);
				s.User["name"] = (string)r["name"];
				return Ack(ClientCommand.SetUserName);
			};
			handlers[ClientCommand.GetMessages] = (s, r) => {
				var messages = (JArray)s.User["_messages"];
				var reply = Message(ServerCommand.GetMessages, new JObject { ["messages"] = messages.DeepClone() });
				if ((bool?)r["clear"] == true) messages.RemoveAll();
				return reply;
			};
			handlers[ClientCommand.Ping] = (s, r) => Message(ServerCommand.Pong);
		}

		JObject CreateUser(JObject request)
		{
			JObject user = NewUserTemplate();
			int id = nextUserId++;
			user["id"] = id;
			user["uid"] = Guid.NewGuid().ToString();
			user["publicId"] = "P" + id;
			user["creationDate"] = DateTime.UtcNow.ToString("o");
			user["fighter"]["id"] = id;
			user["_platformUserId"] = (string)request["platformUserId"];
			user["_messages"] = new JArray();
			if (!user["fighter"]["classIds"].Any()) StartingFighter((JObject)user["fighter"]);
			// The free crate chain starts with the account: one free crate ready now, the next unlocking after it.
			JObject free = Rows("SMReward").First(x => (string)x["type"] == "free");
			for (int i = 0; i < 2; i++) {
				JObject crate = GrantReward(user, (string)free["id"]);
				crate["unlocking"] = true;
				crate["unlockEndDate"] = Now(i * ((int?)free["unlockTime"] ?? 0));
			}
			Users[id] = user;
			return user;
		}

		/// <summary>
		/// When new_user.json names no class, the fighter starts from the static model: the selectable classes open at
		/// the user's rank (by initialIndex) with their initialDyes, the initial tactics placed in each class's startDeck, and
		/// the initial equipment (initialSelected ones worn by the classes that may wear them).
		/// </summary>
		void StartingFighter(JObject f)
		{
			var classes = Rows("SMFighterClass").Where(c => (bool?)c["selectable"] != false && ((int?)c["unlockRank"] ?? 0) >= (int)f["rank"]).OrderBy(c => (int?)c["initialIndex"] ?? 0).ToList();
			if (classes.Count == 0) return;
			var dyes = classes.Select(c => c["initialDyes"]?.Select(d => (string)d).ToArray() ?? new string[0]).ToList();
			f["classIds"] = new JArray(classes.Select(c => c["id"]));
			f["dye0Ids"] = new JArray(dyes.Select(d => d.ElementAtOrDefault(0) ?? ""));
			f["dye1Ids"] = new JArray(dyes.Select(d => d.ElementAtOrDefault(1) ?? d.ElementAtOrDefault(0) ?? ""));
			f["dyes"] = new JArray(dyes.SelectMany(d => d).Distinct().Select(d => new JObject { ["id"] = d }));
			f["classIndex"] = 0;
			f["classId"] = f["classIds"][0];
			f["dye0Id"] = f["dye0Ids"][0];
			f["dye1Id"] = f["dye1Ids"][0];
			var decks = classes.Select(c => c["startDeck"]?.Select(t => (string)t).ToList() ?? new List<string>()).ToList();
			var tactics = Rows("SMTactic").Where(t => (bool?)t["initial"] == true).Select(t => (string)t["id"]).Union(decks.SelectMany(d => d));
			f["tactics"] = new JArray(tactics.Select(id => new JObject { ["id"] = id, ["level"] = 1, ["xp"] = 0, ["indexes"] = new JArray(decks.Select(d => d.IndexOf(id))) }));
			f["equipments"] = new JArray(Rows("SMEquipment").Where(e => (bool?)e["initial"] == true).Select(e => new JObject { ["id"] = e["id"], ["level"] = 1, ["xp"] = 0,
				["indexes"] = new JArray(classes.Select(c => (bool?)e["initialSelected"] == true && (e["fighterClass"] == null || !e["fighterClass"].Any() || e["fighterClass"].Any(x => (string)x == (string)c["id"])) ? (int?)e["type"] ?? 0 : -1)) }));
		}

		JObject FindByPlatform(string platformUserId)
		{
			if (string.IsNullOrEmpty(platformUserId)) return null;
			return Users.Values.FirstOrDefault(u => (string)u["_platformUserId"] == platformUserId);
		}

		/// <summary>The user as the client sees it: the stored object less the server's own "_" fields.</summary>
		internal static JObject Public(JObject user)
		{
			var copy = (JObject)user.DeepClone();
			foreach (var p in copy.Properties().Where(p => p.Name.StartsWith("_")).ToList()) p.Remove();
			return copy;
		}

		JObject Login(Session session, JObject user)
		{
			session.User = user;
			session.Send(Message(ServerCommand.GameInit, new JObject {
				["user"] = Public(user), ["guild"] = UserGuild(user) != null ? GuildData(UserGuild(user)) : new JObject(), ["rewards"] = Rewards(user).DeepClone(),
				["serverUTCDate"] = DateTime.UtcNow.ToString("o"), ["recovered"] = false, ["groups"] = "", ["overrides"] = new JArray() }));
			return Message(ServerCommand.Experiments, new JObject { ["groups"] = "", ["overrides"] = new JArray() });
		}
	}
}
