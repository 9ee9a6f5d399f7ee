
/*
 * Holds the values written into the upgrade request; WebsocketClient sets only path and host.
 */
namespace Evtavan.Protocols.Websockets {
	public class WebsocketConfig {
		public string path = "/";
		public string host = string.Empty;
		public string protocol = string.Empty;
		public string origin = string.Empty;

		public string httpVersion = "1.1";
		public string websocketVersion = "13";
		public string websocketKey = "dGhlIHNhbXBsZSBub25jZQ==";
	}
}
