using System.Collections.Generic;

namespace Evtavan.Protocols
{
  /// <summary>
  /// A BinaryConnection is used to receive and send data through a low level binary protocol. Each message is sent
  /// with a length prefix and delivered whole through the OnBinaryMessageReceived callback.
  /// </summary>
  public class BinaryConnection
  {
    /// <summary>
    /// This delegate defines a callback from the framework to the client.
    /// </summary>
    public delegate void BinaryMessageReceivedHandler(BinaryConnection binaryConnection, byte[] message);
    /// <summary>
    /// This event is fired when data is received.
    /// </summary>
    public event BinaryMessageReceivedHandler OnBinaryMessageReceived;

    /// <summary>
    /// Keeps partial-message state between chunks, so each connection needs its own instance.
    /// </summary>
    private BinaryProtocol binaryProtocol;

    /// <summary>
    /// This is the underlying Connection object.
    /// </summary>
    public Connection connection;

    /// <summary>
    /// This is the binary connection constructor.
    /// </summary>
    /// <param name="connection">An active Connection object.</param>
    public BinaryConnection (Connection connection) {
      this.connection = connection;
      this.binaryProtocol = new BinaryProtocol();
      connection.OnDataReceived += new Connection.DataReceivedHandler(Connection_OnDataReceived);
    }

    private void Connection_OnDataReceived(Connection connection, byte[] data) {
      // Bytes arriving with no subscriber are not decoded, so the framing state advances only
      // while a handler is attached.
      if (OnBinaryMessageReceived != null) {
        List<byte[]> messages = binaryProtocol.Decode(data);
        for (int i=0; i<messages.Count; i++) {
          // Messages completed by one chunk are raised in arrival order on the thread running the
          // data task.
          OnBinaryMessageReceived.Invoke(this, messages[i]);
        }
      }
    }

    /// <summary>
    /// Sends binary data through the connection
    /// </summary>
    /// <param name="message"></param>
    /// <param name="flush"></param>
    public void SendBinary(byte[] message, bool flush = true) {
      // Adds a four-byte length prefix ahead of the message.
      byte[] buffer = binaryProtocol.Encode(message);
      connection.Send(buffer, 0, buffer.Length, flush);
    }
  }
}
