using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Evtavan;
using Evtavan.Protocols;
using Evtavan.Protocols.AMF3;
using Evtavan.Protocols.Websockets;
using Xunit;

namespace Quaneno.Tests
{
	// All Evtavan tests are in this one class: TaskManager's queue is static, so they must not run side by side.
	public class EvtavanTests
	{
		// Callbacks arrive only when the task queue is pumped.
		static void PumpUntil(Func<bool> done)
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(5);
			while (!done()) {
				Assert.True(DateTime.UtcNow < deadline, "timed out");
				TaskManager.ProcessPendingTasks();
				Thread.Sleep(1);
			}
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		static byte[] SelfSignedPfx()
		{
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256)) {
				var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
				using (X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
					return cert.Export(X509ContentType.Pfx, "pw");
			}
		}

		// A server and a client on loopback; returns both ends once connected.
		static (Server server, Connection atServer, Connection atClient) Connect(bool tls = false)
		{
			int port = FreePort();
			byte[] pfx = tls ? SelfSignedPfx() : null;
			var server = new Server(new ServerConfig { ip = "127.0.0.1", port = port,
				secureConfig = tls ? new SecureServerConfig { certificate = pfx, password = "pw" } : null });
			Connection atServer = null, atClient = null;
			string error = null;
			server.OnClientConnected += c => atServer = c;
			server.Start();
			// with TLS the client also offers a certificate, so the client-certificate path runs too
			var client = new Client(new ClientConfig { secureConfig = tls ? new SecureClientConfig { targetHost = "localhost",
				certificate = pfx, password = "pw", remoteCertificateValidationCallback = (o, cert, chain, errors) => true } : null });
			client.OnConnected += c => atClient = c;
			client.OnError += e => error = e;
			client.Connect("127.0.0.1", port);
			PumpUntil(() => error != null || (atServer != null && atClient != null));
			Assert.Null(error);
			return (server, atServer, atClient);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TextTravelsBothWays(bool tls)
		{
			var (server, atServer, atClient) = Connect(tls);
			var serverText = new TextConnection(atServer, Encoding.UTF8, "\0");
			var clientText = new TextConnection(atClient, Encoding.UTF8, "\0");
			string gotServer = null, gotClient = null;
			serverText.OnTextReceived += (t, s) => gotServer = s;
			clientText.OnTextReceived += (t, s) => gotClient = s;
			clientText.SendText("{\"cmd\":1,\"name\":\"Zoë\"}");
			serverText.SendText("{\"cmd\":2}");
			PumpUntil(() => gotServer != null && gotClient != null);
			Assert.Equal("{\"cmd\":1,\"name\":\"Zoë\"}", gotServer);
			Assert.Equal("{\"cmd\":2}", gotClient);
			server.Stop();
		}

		[Fact]
		public void BinaryTravelsBothWays()
		{
			var (server, atServer, atClient) = Connect();
			var serverBin = new BinaryConnection(atServer);
			var clientBin = new BinaryConnection(atClient);
			byte[] gotServer = null, gotClient = null;
			serverBin.OnBinaryMessageReceived += (b, m) => gotServer = m;
			clientBin.OnBinaryMessageReceived += (b, m) => gotClient = m;
			byte[] big = new byte[5000];
			new Random(1).NextBytes(big);
			clientBin.SendBinary(big);
			serverBin.SendBinary(new byte[] { 0, 255, 7 });
			PumpUntil(() => gotServer != null && gotClient != null);
			Assert.Equal(big, gotServer);
			Assert.Equal(new byte[] { 0, 255, 7 }, gotClient);
			server.Stop();
		}

		[Fact]
		public void AMF3ObjectsTravelBothWays()
		{
			var (server, atServer, atClient) = Connect();
			var serverAmf = new AMF3Connection(atServer);
			var clientAmf = new AMF3Connection(atClient);
			object gotServer = null, gotClient = null;
			serverAmf.OnObjectReceived += (a, o) => gotServer = o;
			clientAmf.OnObjectReceived += (a, o) => gotClient = o;
			// ints outside AMF3's 29 bits go as a double; strings are UTF-8
			clientAmf.SendObject(new Dictionary<string, object> { { "big", 300000000 }, { "low", -300000000 }, { "name", "Zoë €" }, { "n", 5 } });
			serverAmf.SendObject(new List<object> { "ok", true, null, 1.5 });
			PumpUntil(() => gotServer != null && gotClient != null);
			var dict = Assert.IsType<Dictionary<string, object>>(gotServer);
			Assert.Equal(300000000.0, dict["big"]);
			Assert.Equal(-300000000.0, dict["low"]);
			Assert.Equal("Zoë €", dict["name"]);
			Assert.Equal(5, dict["n"]);
			Assert.Equal(new List<object> { "ok", true, null, 1.5 }, gotClient);
			server.Stop();
		}

		[Fact]
		public void AMF3ReferencesFollowTheSpecsTables()
		{
			// a typed object "Pt" { a: [[]], c: itself, b: a again, d: the string "b" again }, all by reference as a spec encoder writes them
			var decoder = new AMF3Decoder();
			decoder.AddData(new byte[] { 0x0a, 0x0b, 0x05, (byte)'P', (byte)'t',
				0x03, (byte)'a', 0x09, 0x03, 0x01, 0x09, 0x01, 0x01,
				0x03, (byte)'c', 0x0a, 0x00,
				0x03, (byte)'b', 0x09, 0x02,
				0x03, (byte)'d', 0x06, 0x06, 0x01 });
			var pt = Assert.IsType<Dictionary<string, object>>(decoder.Decode());
			Assert.Equal(new List<object> { new List<object>() }, pt["a"]);
			Assert.Same(pt, pt["c"]);
			Assert.Same(pt["a"], pt["b"]);
			Assert.Equal("b", pt["d"]);

			// a date, the object table's 66th entry, sent again by reference: its index takes two bytes
			var dates = new List<byte> { 0x09, 0x81, 0x05, 0x01 };
			for (int i = 0; i < 64; i++) dates.AddRange(new byte[] { 0x09, 0x01, 0x01 });
			dates.AddRange(new byte[] { 0x08, 0x01, 0x42, 0x6D, 0x1A, 0x94, 0xA2, 0, 0, 0, 0x08, 0x81, 0x02, 0, 0, 0, 0, 0, 0, 0 }); // the zeros let a misread end
			decoder.AddData(dates.ToArray());
			var list = Assert.IsType<List<object>>(decoder.Decode());
			Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40), list[64]);
			Assert.Equal(list[64], list[65]);

			// a sealed typed object P { x: 1 }, one more by its traits' reference, an XML document, a byte array, the XML by reference, then 7
			decoder = new AMF3Decoder(); // the zeros above are still queued
			decoder.AddData(new byte[] { 0x09, 0x0d, 0x01, 0x0a, 0x13, 0x03, (byte)'P', 0x03, (byte)'x', 0x04, 0x01, 0x0a, 0x01, 0x04, 0x02,
				0x07, 0x09, (byte)'<', (byte)'a', (byte)'/', (byte)'>', 0x0c, 0x05, 0x01, 0x02, 0x0b, 0x06, 0x04, 0x07 });
			var items = Assert.IsType<List<object>>(decoder.Decode());
			Assert.Equal(new List<object> { new Dictionary<string, object> { ["x"] = 1 }, new Dictionary<string, object> { ["x"] = 2 },
				"<a/>", new byte[] { 1, 2 }, "<a/>", 7 }, items);
		}

		// Frames a client sent to the server (after its upgrade request), unmasked; short frames only.
		static List<(int op, bool masked, byte[] payload)> ClientFrames(List<byte> raw)
		{
			var frames = new List<(int, bool, byte[])>();
			byte[] bytes;
			lock (raw) bytes = raw.ToArray(); // another test class may pump the shared queue
			int i = bytes.AsSpan().IndexOf("\r\n\r\n"u8) + 4;
			while (i >= 4 && i + 2 <= bytes.Length) {
				bool masked = bytes[i + 1] >= 0x80;
				int len = bytes[i + 1] & 0x7F, head = masked ? 6 : 2;
				if (i + head + len > bytes.Length) break;
				var payload = new byte[len];
				for (int k = 0; k < len; k++) payload[k] = (byte)(bytes[i + head + k] ^ (masked ? bytes[i + 2 + k % 4] : 0));
				frames.Add((bytes[i] & 0x0F, masked, payload));
				i += head + len;
			}
			return frames;
		}

		[Fact]
		public void WebsocketMessagesPingAndClose()
		{
			int port = FreePort();
			var server = new Server(new ServerConfig { ip = "127.0.0.1", port = port });
			var raw = new List<byte>();
			WebsocketConnection atServer = null, atClient = null;
			string gotServer = null, gotClient = null;
			bool serverClosed = false;
			server.OnClientConnected += c => {
				c.OnDataReceived += (conn, data) => { lock (raw) raw.AddRange(data); };
				atServer = new WebsocketConnection(c, WebsocketMode.MESSAGE, false);
				// sent at once after the upgrade reply, so it tends to arrive in the same read as the handshake's end
				atServer.OnWebsocketConnectionEstablished += w => w.SendTextMessage("welcome", 1024);
				atServer.OnTextMessage += (w, m) => gotServer = m;
				atServer.OnWebsocketConnectionClosed += w => serverClosed = true;
			};
			server.Start();
			var client = new WebsocketClient();
			client.OnConnected += w => {
				atClient = w;
				w.OnTextMessage += (x, m) => gotClient = m;
				w.SendTextMessage("hi ☃", 1024);
			};
			client.Open("ws://127.0.0.1:" + port + "/game");
			PumpUntil(() => gotServer != null && gotClient != null);
			Assert.Equal("hi ☃", gotServer);
			Assert.Equal("welcome", gotClient);

			atServer.SendPingFrame(""); // an empty frame is whole once its two header bytes are in
			PumpUntil(() => ClientFrames(raw).Exists(f => f.op == 10));
			atServer.SendPingFrame("p");
			PumpUntil(() => ClientFrames(raw).FindAll(f => f.op == 10).Count == 2);
			atClient.Close();
			PumpUntil(() => serverClosed);

			var frames = ClientFrames(raw);
			Assert.All(frames, f => Assert.True(f.masked)); // a client masks every frame, pong included
			Assert.Equal("p", Encoding.UTF8.GetString(frames.FindLast(f => f.op == 10).payload));
			Assert.Equal(new byte[] { 0x03, 0xE8 }, frames.Find(f => f.op == 8).payload); // 1000, network order
			server.Stop();
		}

		[Theory]
		[InlineData("HTTP/1.1 101 Switching Protocols", "wrong=")]
		[InlineData("HTTP/1.1 403 Forbidden", "s3pPLMBiTxaQ9kYGzzhZRbK+xOo=")] // the right accept for the default key
		public void WebsocketClientFailsABadUpgradeReply(string status, string accept)
		{
			var (server, atServer, atClient) = Connect();
			var ws = new WebsocketConnection(atClient, WebsocketMode.MESSAGE, true);
			bool established = false;
			string error = null;
			ws.OnWebsocketConnectionEstablished += w => established = true;
			ws.OnError += (w, e) => error = e;
			byte[] reply = Encoding.UTF8.GetBytes(status + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			atServer.Send(reply, 0, reply.Length);
			PumpUntil(() => error != null || established);
			Assert.False(established);
			server.Stop();
		}

		[Fact]
		public void WebsocketServerAcceptsTheFirstOfferedProtocol()
		{
			var (server, atServer, atClient) = Connect();
			new WebsocketConnection(atServer, WebsocketMode.MESSAGE, false);
			string reply = "";
			atClient.OnDataReceived += (c, data) => reply += Encoding.UTF8.GetString(data);
			byte[] request = Encoding.UTF8.GetBytes("GET / HTTP/1.1\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Protocol: chat, superchat\r\n\r\n");
			atClient.Send(request, 0, request.Length);
			PumpUntil(() => reply.EndsWith("\r\n\r\n"));
			Assert.Contains("\r\nSec-WebSocket-Protocol: chat\r\n", reply);
			server.Stop();
		}

		[Fact]
		public void RefusedConnectionRaisesOnError()
		{
			var client = new Client(new ClientConfig());
			string error = null;
			client.OnError += e => error = e;
			client.Connect("127.0.0.1", FreePort());
			PumpUntil(() => error != null);
			Assert.NotEmpty(error);
		}

		[Fact]
		public void CloseOnOneSideRaisesClosedOnTheOther()
		{
			var (server, atServer, atClient) = Connect();
			bool closed = false;
			atClient.OnConnectionClosed += c => closed = true;
			atServer.Close();
			PumpUntil(() => closed);
			server.Stop();
		}
	}
}
