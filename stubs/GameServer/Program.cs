// Stand-in for the game's server (plain; lets the game's code run). A console program on loopback: UTF-8 JSON
// objects with "cmd", each ended by one NUL byte, over TCP. It keeps each user's state in memory and answers each
// request from the request and that state. Lines typed on standard input push messages to the connected clients:
//   push <ServerCommand name> [json object of the other fields]
// Arguments: [port [static model file]]; or the environment: QUANENO_SERVER_PORT, QUANENO_STATIC_MODEL (the static
// model JSON the client also loads). The server's own constants are server.json beside the program.
using System;
using System.Net;

namespace Pellabex.GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("QUANENO_SERVER_PORT") ?? "47001");
			var server = new Server(IPAddress.Loopback, port);
			server.LoadStaticModel(args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("QUANENO_STATIC_MODEL"));
			server.Start();
			Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
			string line;
			while ((line = Console.ReadLine()) != null) {
				Console.WriteLine(server.Command(line));
			}
			server.Stop();
			return 0;
		}
	}
}
