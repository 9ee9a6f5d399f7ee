/*
 * Serialises a tree of .NET values into AMF3 bytes. Each Encode call gives ns a fresh MemoryStream
 * and calls WriteData, which writes a one-byte type marker and passes the value to a writer.
 * WriteArray, WriteSystemArray and WriteObject call WriteData for each element, so nested values
 * are encoded recursively. Values of unsupported types are written as the null marker. No
 * reference tables are kept, so every string, array and object is written inline in full.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Evtavan.Protocols.AMF3
{
  /// <summary>
  /// An AMF3Encoder encodes objects into AMF3 format.
  /// </summary>
  public class AMF3Encoder
  {
    /// <summary>
    /// All the writers append to this stream for the current Encode call, so one instance can serve
    /// only one Encode at a time.
    /// </summary>
    private MemoryStream ns;

    /// <summary>
    /// An AMF3Encoder encodes objects into AMF3 format.
    /// </summary>
    public AMF3Encoder() {
    }

    private void WriteByte(byte b) {
      ns.WriteByte(b);
    }

    /// <summary>
    /// Encodes an object into AMF3 format and returns the encoded bytes.
    /// </summary>
    /// <param name="obj">Dictionary, List, Array, String, Int32, UInt32, DateTime, Double, Single, Boolean, or null</param>
    public byte[] Encode(Object obj) {
      ns = new MemoryStream();
      WriteData(obj);
      return ns.ToArray();
    }

    /// <summary>
    /// An internal method that performs the encoding of data.
    /// </summary>
    /// <param name="data"></param>
    private void WriteData(Object data) {
      if (data == null) { WriteByte(0x01); }
      else if (data is bool) { if (!(bool)data) { WriteByte(0x02); } else { WriteByte(0x03); } }
      // AMF3 integers hold 29 bits; wider ones go as a double
      else if (data is int && (int)data >= -0x10000000 && (int)data <= 0x0fffffff) { WriteByte(0x04); WriteInt((Int32)data); }
      else if (data is uint && (uint)data <= 0x0fffffff) { WriteByte(0x04); WriteInt((Int32)(uint)data); }
      else if (data is int || data is uint) { WriteByte(0x05); WriteFloat(Convert.ToDouble(data)); }
      else if (data is double) { WriteByte(0x05); WriteFloat((Double)data); }
	    else if (data is float) { WriteByte(0x05); WriteFloat((Double)Convert.ToDouble(data)); }
      else if (data is String) { WriteByte(0x06); WriteString((string)data); }
      else if (data is DateTime) { WriteByte(0x08); WriteDate((DateTime)data); }
      else if (data is List<object>) { WriteByte(0x09); WriteArray((List<object>)data); }
	    else if (data is Array) { WriteByte(0x09); WriteSystemArray((Array)data); }
      else if (data is Dictionary<string, object>) { WriteByte(0x0a); WriteObject((Dictionary<string, object>)data); }
      else { WriteByte(0x01); }
    }

    /// <summary>
    /// Writes the AMF3 variable-length integer: 7 value bits per byte, with the high bit set when
    /// another byte follows, and a full 8 bits in a fourth byte. For example, 300 (0x12c) takes the
    /// two-byte branch: (300 &gt;&gt; 7) + 0x80 = 0x82, then 300 &amp; 0x7f = 0x2c.
    /// </summary>
    private void WriteInt (Int32 data) {
      if (data >= 0) {
        if (data <= 0x7f) {
          WriteByte((byte)data);
        }
        else if (data <= 0x3fff) {
          WriteByte((byte)((data >> 7) + 0x80));
          WriteByte((byte)(data & 0x7f));
        }
        else if (data <= 0x1fffff) {
          WriteByte((byte)((data >> 14) + 0x80));
          WriteByte((byte)(((data & 0x3fff) >> 7) + 0x80));
          WriteByte((byte)(data & 0x7f));
        }
        else if (data <= 0x0fffffff) {
          // The top 7 bits come first, then two 7-bit groups, then the low 8 bits whole, with no
          // continuation bit.
          WriteByte((byte)((data >> 22) + 0x80));
          WriteByte((byte)(((data & 0x3fffff) >> 15) + 0x80));
          WriteByte((byte)(((data & 0x7fff) >> 8) + 0x80));
          WriteByte((byte)(data & 0xff));
        }
      }
      else {
        WriteByte((byte)(data >> 22));
        WriteByte((byte)(((data & 0x3fffff) >> 15) + 0x80));
        WriteByte((byte)(((data & 0x7fff) >> 8) + 0x80));
        WriteByte((byte)(data & 0xff));
      }
    }

    private void WriteFloat (double data) {
      // may not work on machines that are not little-endian
      Int64 x = BitConverter.DoubleToInt64Bits(data);
      for (int i=0; i<8; i++) {
        WriteByte((BitConverter.GetBytes(x))[7 - i]);
      }
    }

    private void WriteString(string data) {
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data); // AMF3 strings are UTF-8
      // The header is the UTF-8 byte count shifted left with the low bit set, which marks an
      // inline string; "hi" gives (2 << 1) + 1 = 5.
      WriteInt((bytes.Length << 1) + 1);
      ns.Write(bytes, 0, bytes.Length);
    }

    private void WriteDate(DateTime data) {
		  TimeSpan t = data.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0));
      double dateTimestamp = t.TotalMilliseconds;

      // Flag 0x01 marks an inline date. The millisecond offset from 1970-01-01 follows as a double
      // and is computed from data as given, with no time zone conversion.
      WriteByte(0x01);
      WriteFloat(dateTimestamp);
		}

    private void WriteArray(List<object> data) {
      int count = data.Count;
      // The count header is built as for strings. The following 0x01 is the empty key that ends
      // the empty associative part, and the dense elements come after it.
      WriteInt((count << 1) + 1);
      WriteByte(0x01);
      for (int i = 0; i < count; i++) {
        WriteData(data[i]);
      }
    }
    private void WriteSystemArray(Array data) {
      int count = data.Length;
      WriteInt((count << 1) + 1);
      WriteByte(0x01);
      for (int i = 0; i < count; i++) {
        WriteData(data.GetValue(i));
      }
    }

    private void WriteObject (Dictionary<string, object> data) {
      // 0x0b marks an inline object with inline traits, dynamic, with no sealed members. The empty
      // string after it is the anonymous class name, and the empty string at the end closes the
      // dynamic key/value list.
      WriteInt(0x0b);
      WriteString(string.Empty);
      foreach (string key in data.Keys) {
        WriteString(key);
        WriteData(data[key]);
      }
      WriteString(string.Empty);
    }
  }
}
