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
			Users[id] = user;
			return user;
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
