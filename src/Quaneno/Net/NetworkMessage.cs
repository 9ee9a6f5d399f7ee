/*
 * Holds one server message: its source client, command and decoded payload.
 */
namespace Pellabex.Quaneno.Net {
	public class NetworkMessage {

		public NetworkClient source;
		public ServerCommand command;
		public object data;

		public NetworkMessage(NetworkClient source, ServerCommand command, object data) {
			this.source = source;
			this.command = command;
			this.data = data;
		}

	}
}
