using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Evtavan.Protocols
{
  /// <summary>
  /// A TextProtocol is used to decode safe text and encode text into safe text. The design of the protocol allows any text to be sent when
  /// encoded and received when decoded. However, the encoding option must be provided in consideration with the peer options.
  /// The terminator must also be specified in consideration with the terminator provided by your sender.
  /// </summary>
  public class TextProtocol
  {
    /// <summary>
    /// Holds the bytes of the current line, including any terminator bytes matched so far.
    /// </summary>
    private MemoryStream buffer;
    private byte[] terminator;
    private int terminatorIndex;
    private System.Text.Encoding encoding;

    /// <summary>
    /// The text protocol constructor.
    /// </summary>
    /// <param name="encoding">The text encoding mode.</param>
    /// <param name="terminator">The terminator character sequence (defaults to correct sequence for System.Text.Encoding.ASCII)</param>
    public TextProtocol(System.Text.Encoding encoding, string terminator = "\r\n") {
      buffer = new MemoryStream();
      this.encoding = encoding;
      this.terminator = encoding.GetBytes(terminator);
    }

    /// <summary>
    /// Searches data for unsafe terminators, strips them out and returns the remaining safe text.
    /// </summary>
    /// <param name="data">Unfiltered bytes containing unsafe terminator combinations.</param>
    /// <returns>A string of text without unsafe terminator combinations.</returns>
    public List<string> Decode(byte[] data) {
      List<string> result = new List<string>();
      for (int i=0; i<data.Length; i++) {
        byte b = data[i];
        // Each byte is stored before matching, so on a full match the last terminator.Length bytes
        // are the terminator and are cut off.
        buffer.WriteByte(b);
        if (TerminatorDetected(b)) {
          // Whole lines are decoded at once, so a multi-byte character split across chunks still
          // decodes correctly.
          result.Add(encoding.GetString(buffer.GetBuffer(), 0, (int)buffer.Position - terminator.Length));
          buffer.Position = 0;
          // SetLength(0) keeps the buffer's capacity for the next line.
          buffer.SetLength(0);
        }
      }
      return result;
    }

    /// <summary>
    /// Takes a string of text and ensures the terminator is properly in place.
    /// </summary>
    /// <param name="text">The string of text to be encoded and terminated.</param>
    /// <returns>The original text with a safe terminator in place.</returns>
    public byte[] Encode(string text) {
      byte[] bytes = encoding.GetBytes(text);
      byte[] data = new byte[bytes.Length + terminator.Length];
      System.Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
      System.Buffer.BlockCopy(terminator, 0, data, bytes.Length, terminator.Length);
      return data;
    }

    /// <summary>
    /// Matches the terminator byte by byte across calls, with terminatorIndex counting the leading
    /// terminator bytes just seen. On a mismatch the count restarts at 1 if the byte can begin a
    /// new match, so "\r\r\n" still ends a line with "\r".
    /// </summary>
    private bool TerminatorDetected (byte b) {
      if (b == terminator[terminatorIndex]) {
        if (terminatorIndex == (terminator.Length - 1)) {
          terminatorIndex = 0;
          return true;
        }
        terminatorIndex++;
      }
      else {
        terminatorIndex = b == terminator[0] ? 1 : 0;
      }
      return false;
    }
  }
}
