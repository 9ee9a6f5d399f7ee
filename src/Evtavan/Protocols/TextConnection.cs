using System.Collections.Generic;
using System.Text;

namespace Evtavan.Protocols
{
  /// <summary>
  /// A TextConnection is used to receive and send text through a low level text protocol. There are internal methods that
  /// ensure that incoming text does not unintentionally trigger the terminator sequence within a text transmission.
  /// </summary>
  public class TextConnection
  {
    /// <summary>
    /// This delegate defines a callback from the framework to the client.
    /// </summary>
    public delegate void TextReceivedHandler(TextConnection textConnection, string text);
    /// <summary>
    /// This event is fired when text is received.
    /// </summary>
    public event TextReceivedHandler OnTextReceived;

    /// <summary>
    /// Keeps partial text and terminator-matching state between chunks, so each connection needs
    /// its own instance.
    /// </summary>
    private TextProtocol textProtocol;

    /// <summary>
    /// This is the underlying Connection object.
    /// </summary>
    public Connection connection;

    /// <summary>
    /// This is the text connection constructor.
    /// </summary>
    /// <param name="connection">An active Connection object.</param>
    /// <param name="encoding">The text encoding mode.</param>
    /// <param name="terminator">The terminator character sequence (defaults to correct sequence for System.Text.Encoding.ASCII)</param>
    public TextConnection (Connection connection, System.Text.Encoding encoding, string terminator = "\r\n") {
      this.connection = connection;
      // Both peers must use the same encoding and terminator, because the terminator is matched on
      // encoded bytes.
      textProtocol = new TextProtocol(encoding, terminator);

      connection.OnDataReceived += new Connection.DataReceivedHandler(Connection_OnDataReceived);
    }

    private void Connection_OnDataReceived(Connection connection, byte[] data) {
      // Bytes arriving with no subscriber are not decoded, so the line state advances only while a
      // handler is attached.
      if (OnTextReceived != null) {
        List<string> texts = textProtocol.Decode(data);
        for (int i=0; i<texts.Count; i++) {
          OnTextReceived.Invoke(this, texts[i]);
        }
      }
    }
    /// <summary>
    /// Sends text through the connection
    /// </summary>
    /// <param name="text"></param>
    /// <param name="flush"></param>
    public void SendText(string text, bool flush = true) {
      byte[] buffer = textProtocol.Encode(text);
      // The terminator is appended without escaping, so text that contains the terminator arrives
      // as several pieces.
      connection.Send(buffer, 0, buffer.Length, flush);
    }
  }
}
