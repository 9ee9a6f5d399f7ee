/*
 * Opens a WebSocket client connection from a URI and reports its progress through events. Open
 * picks the host, port, path and whether to use a secure config, then starts a Client connect.
 * Once the socket connects, Client_OnConnected wraps it in a WebsocketConnection in message mode,
 * which sends the upgrade request. OnConnected fires only after the upgrade reply is accepted, and
 * errors from Client are passed to OnError. Connected and Close act on that WebsocketConnection,
 * which stays null until the socket connects.
 */
using System;
using System.Security.Cryptography;

namespace Evtavan.Protocols.Websockets {
	public class WebsocketClient {

		private WebsocketConnection websocketConnection = null;
		private string host = string.Empty;
		private UInt16 port = 80;
		private string path = string.Empty;

		public WebsocketClient() {

		}

		public delegate void OnInfoHandler(string info);
		public delegate void OnErrorHandler(string error);
		public delegate void OnConnectedHandler(WebsocketConnection websocketConnection);

		public event OnInfoHandler OnInfo;
		public event OnConnectedHandler OnConnected;
		public event OnErrorHandler OnError;

		/// <summary>
		/// Stays false through the handshake too, since WebsocketConnection reports connected only
		/// after switching to binary framing.
		/// </summary>
		public bool Connected {
			get {
				if (websocketConnection == null) {
					return false;
				} else {
					return websocketConnection.Connected;
				}
			}
		}

		public void Open(string URI, byte[] certificate = null, string password = "") {
			Uri httpURI = new Uri(URI);
			host = httpURI.Host;
			bool isSecure = false;
			switch (httpURI.Scheme) {
				case "http": case "ws":
					// An unknown scheme with its default port leaves port at its previous value,
					// 80 at first.
					if (httpURI.IsDefaultPort) {
						port = 80;
					}
					break;
				case "https": case "wss":
					if (httpURI.IsDefaultPort) {
						port = 443;
					}
					isSecure = true;
					break;
			}
			if (!httpURI.IsDefaultPort) {
				port = Convert.ToUInt16(httpURI.Port);
			}
			path = httpURI.PathAndQuery;
			ClientConfig cfg = new ClientConfig ();
			if (isSecure) {
				cfg.secureConfig = new SecureClientConfig ();
				cfg.secureConfig.targetHost = host;
				cfg.secureConfig.certificate = certificate;
				cfg.secureConfig.password = password;
			}
			Client client = new Client(cfg);
			client.OnConnected += Client_OnConnected;
			client.OnError += Client_OnError;
			client.Connect (host, port); 
		}

		public void Close() {
			if (websocketConnection != null) {
				websocketConnection.Close ();	
			}
		}

		private void Client_OnError (string error) {
			if (OnError != null) {
				OnError.Invoke (error);
			}
		}

		private void Client_OnConnected (Connection connection) {
			if (OnInfo != null) {
				OnInfo.Invoke ("Socket connection stablished");
			}
			WebsocketConfig cfg = new WebsocketConfig ();
			cfg.path = path;
			cfg.host = host;
			// Passing true marks the client side, so the constructor sends the upgrade request at
			// once using path and host.
			websocketConnection = new WebsocketConnection (connection, WebsocketMode.MESSAGE, true, cfg);
			websocketConnection.OnWebsocketConnectionEstablished += WebSocket_OnWebsocketConnectionEstablished;
		}

		private void WebSocket_OnWebsocketConnectionEstablished (WebsocketConnection websocket) {
			if (OnConnected != null) {
				OnConnected.Invoke (websocket);
			}
		}
	}
}
