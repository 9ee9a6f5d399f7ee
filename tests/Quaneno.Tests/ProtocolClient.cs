using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Quaneno.Tests
{
	/// <summary>
	/// A second user where a job needs one: a connection to the game-server stand-in speaking the client's protocol (JSON
	/// objects, each ended by a NUL byte). What arrives is kept in Received.
	/// </summary>
	sealed class ProtocolClient : IDisposable
	{
		readonly TcpClient tcp;
		public readonly List<JObject> Received = new List<JObject>();

		public ProtocolClient(int port)
		{
			tcp = new TcpClient("127.0.0.1", port);
			new Thread(() => {
				var pending = new List<byte>();
				var buffer = new byte[4096];
				int n;
				try {
					while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
						for (int i = 0; i < n; i++)
							if (buffer[i] != 0) pending.Add(buffer[i]);
							else { var m = JObject.Parse(Encoding.UTF8.GetString(pending.ToArray())); pending.Clear(); lock (Received) Received.Add(m); }
				} catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public void Send(ClientCommand command, JObject data = null)
		{
			data = data ?? new JObject();
			data["cmd"] = (int)command;
			byte[] bytes = Encoding.UTF8.GetBytes(data.ToString(Newtonsoft.Json.Formatting.None) + "\0");
			lock (tcp) tcp.GetStream().Write(bytes, 0, bytes.Length);
		}

		/// <summary>Waits for a message of the reply command that matches, among those received from the from-th on.</summary>
		public JObject Wait(ServerCommand reply, Func<JObject, bool> match = null, int seconds = 10, int from = 0)
		{
			for (int t = 0; t < seconds * 100; t++, Thread.Sleep(10))
				lock (Received) { var m = Received.Skip(from).FirstOrDefault(x => (int)x["cmd"] == (int)reply && (match == null || match(x))); if (m != null) return m; }
			throw new TimeoutException(reply.ToString());
		}

		public int Count(ServerCommand command)
		{
			lock (Received) return Received.Count(m => (int)m["cmd"] == (int)command);
		}

		/// <summary>The tactics in the deck of the user's current class.</summary>
		public static string[] Deck(JObject user)
		{
			int c = (int)user["fighter"]["classIndex"];
			return user["fighter"]["tactics"].Where(t => (int)t["indexes"][c] >= 0).Select(t => (string)t["id"]).ToArray();
		}

		public void Dispose() => tcp.Close();
	}
}
