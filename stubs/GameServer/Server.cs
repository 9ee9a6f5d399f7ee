// Stand-in for the game's server: connections, framing and dispatch.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		readonly TcpListener listener;
		readonly List<Session> sessions = new List<Session>();
		readonly object sync = new object();
		readonly Dictionary<ClientCommand, Func<Session, JObject, JObject>> handlers = new Dictionary<ClientCommand, Func<Session, JObject, JObject>>();

		/// <summary>Commands answered before a login (or a fight's FightInit).</summary>
		static readonly ClientCommand[] open = { ClientCommand.GameFirstInit, ClientCommand.GameInit, ClientCommand.GamePlatformInit,
			ClientCommand.CheckUserPlatformCredentials, ClientCommand.Ping, ClientCommand.FightInit, ClientCommand.TournamentFightInit };

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public Server(IPAddress address, int port)
		{
			listener = new TcpListener(address, port);
			RegisterAccount();
			RegisterShop();
			RegisterRewards();
			RegisterDojo();
			RegisterLeaderboards();
			RegisterGuilds();
			RegisterMap();
			RegisterTournament();
			RegisterFight();
		}

		public void Start()
		{
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
			lock (sync) foreach (var s in sessions.ToArray()) s.Close();
		}

		void AcceptLoop()
		{
			try {
				while (true) {
					var session = new Session(this, listener.AcceptTcpClient());
					lock (sync) sessions.Add(session);
					new Thread(session.ReadLoop) { IsBackground = true }.Start();
				}
			} catch (SocketException) {
			} catch (ObjectDisposedException) {
			} catch (InvalidOperationException) {
			}
		}

		internal void Closed(Session session)
		{
			lock (sync) {
				sessions.Remove(session);
				LeftFight(session);
			}
		}

		internal void Handle(Session session, string text)
		{
			JObject request = JObject.Parse(text);
			var command = (ClientCommand)(int)request["cmd"];
			Func<Session, JObject, JObject> handler;
			JObject reply;
			lock (sync) {
				if (!handlers.TryGetValue(command, out handler)) {
					Console.WriteLine("GameServer: no handler for " + command);
					reply = Error(command, ServerError.Command);
				} else if (session.User == null && !open.Contains(command)) {
					reply = Error(command, ServerError.Flow);
				} else {
					reply = handler(session, request);
				}
			}
			if (reply != null) session.Send(reply);
		}

		/// <summary>Console control: "push <ServerCommand> [json]" sends a message to every connected client.</summary>
		public string Command(string line)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, 3);
			if (parts.Length < 2 || parts[0] != "push") return "usage: push <ServerCommand> [json]";
			ServerCommand command;
			if (!Enum.TryParse(parts[1], out command)) return "unknown command " + parts[1];
			JObject message = parts.Length > 2 ? JObject.Parse(parts[2]) : new JObject();
			Session[] targets;
			lock (sync) targets = sessions.ToArray();
			foreach (var s in targets) s.Send(Message(command, message));
			return "pushed " + command + " to " + targets.Length;
		}

		internal static JObject Message(ServerCommand command, JObject fields = null)
		{
			var message = fields != null ? (JObject)fields.DeepClone() : new JObject();
			message["cmd"] = (int)command;
			return message;
		}

		internal static JObject Ack(ClientCommand command)
		{
			return Message(ServerCommand.Ack, new JObject { ["command"] = (int)command });
		}

		internal static JObject Error(ClientCommand command, ServerError error)
		{
			return Message(ServerCommand.Error, new JObject { ["error"] = (int)error, ["command"] = (int)command });
		}
	}

	public class Session
	{
		readonly Server server;
		readonly TcpClient client;
		readonly NetworkStream stream;
		public JObject User;
		public Fight Fight;

		public Session(Server server, TcpClient client)
		{
			this.server = server;
			this.client = client;
			client.NoDelay = true;
			stream = client.GetStream();
		}

		public void ReadLoop()
		{
			var pending = new List<byte>();
			var buffer = new byte[4096];
			try {
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
					for (int i = 0; i < read; i++) {
						if (buffer[i] != 0) { pending.Add(buffer[i]); continue; }
						string text = Encoding.UTF8.GetString(pending.ToArray());
						pending.Clear();
						server.Handle(this, text);
					}
				}
			} catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) {
			}
			Close();
		}

		public void Send(JObject message)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None) + "\0");
			try {
				lock (this) stream.Write(bytes, 0, bytes.Length);
			} catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) {
			}
		}

		public void Close()
		{
			client.Close();
			server.Closed(this);
		}
	}
}
