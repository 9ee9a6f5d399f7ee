/*
 * Turns a stream of AMF3-encoded bytes into plain .NET values: booleans, ints, doubles, strings,
 * DateTime, List, Dictionary, byte arrays or null. A producer thread hands in chunks through
 * AddData, and the decoding side pulls them one byte at a time through ReadByte, which blocks
 * until data arrives. Decode resets the string, object and traits reference tables and then walks
 * the value with the recursive ReadData. Each Read method either decodes an inline value and
 * records it in a table, or reads a back-reference index into one of those tables.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Evtavan.Protocols.AMF3
{
  /// <summary>
  /// An AMF3Decoder decodes objects from AMF3 format.
  /// </summary>
  public class AMF3Decoder
  {
    /// <summary>
    /// Chunks that have been received but not yet consumed. Access is guarded by sync because
    /// AddData and ReadByte may run on different threads.
    /// </summary>
    private Queue<byte[]> incomingData;
    private List<string> stringlist;
    private List<object> objectlist;
    private List<(List<string> sealedNames, bool dynamic)> traitslist;
    /// <summary>
    /// The chunk currently being read; null means the next ReadByte must dequeue a new chunk.
    /// </summary>
    private byte[] currentData;
    private int dataIndex;

    private object sync = new object();

    /// <summary>
    /// An AMF3Decoder decodes objects from AMF3 format.
    /// </summary>
    public AMF3Decoder () {
      incomingData = new Queue<byte[]>();
    }

    /// <summary>
    /// Reads a single byte from the received data.
    /// </summary>
    /// <returns>The single byte following the current position in the received data.</returns>
    private byte ReadByte () {
      // Polls once per millisecond while the queue is empty, so this call blocks until AddData
      // supplies a chunk.
      if (currentData == null) {
        bool waiting = false;
        while (!waiting) {
          lock(sync) {
            waiting = incomingData.Count > 0 ? true : false;
          }
          Thread.Sleep(1);
        }
        lock(sync) {
          currentData = incomingData.Dequeue();
        }
        dataIndex = 0;
      }
      byte result = currentData[dataIndex++];
      // Dropping the finished chunk here makes the next call fetch a new one; a value may span
      // several chunks.
      if (dataIndex == currentData.Length) {
        currentData = null;
      }
      return result;
    }

    public void AddData(byte[] data) {
      lock(sync) {
        incomingData.Enqueue(data);
      }
    }

    /// <summary>
    /// Decodes an object of any valid AMF3 type from the received data.
    /// </summary>
    /// <returns>String, Int32, Double, DateTime, List, Dictionary, Boolean, byte[], or null</returns>
    public Object Decode () {
      // Fresh tables per call mean back-references only resolve within one top-level value.
      stringlist = new List<string>();
      objectlist = new List<object>();
      traitslist = new List<(List<string> sealedNames, bool dynamic)>();
      return ReadData();
    }

    /// <summary>
    /// An internal method that performs the decoding of data.
    /// </summary>
    /// <returns></returns>
    private object ReadData () {
      object result = null;

      // Any marker not listed leaves result null without reading further bytes.
      switch (ReadByte()) {
        case 0x00: // undefined
          result = null;
          break;

        case 0x01: // null
          result = null;
          break;

        case 0x02: // boolean false
          result = false;
          break;

        case 0x03: // boolean true
          result = true;
          break;

        case 0x04: // integer
          result = ReadInt();
          break;

        case 0x05: // number
          result = ReadFloat();
          break;

        case 0x06: // string
          result = ReadString();
          break;

        case 0x08: // date
          result = ReadDate();
          break;

        case 0x09: // array
          result = ReadArray();
          break;

        case 0x0a: // object
          result = ReadObject();
          break;

        case 0x07: // xml document
        case 0x0b: // xml string
          result =  ReadXMLString();
          break;

        case 0x0c: // byte array
          result = ReadByteArray();
          break;
      }

      return result;
    }

    /// <summary>
    /// Reads a U29 integer. Up to three bytes each give 7 bits while the high bit is set, and a
    /// fourth byte gives all 8 bits. For example, 0x81 0x00 yields (1 &lt;&lt; 7) + 0 = 128.
    /// </summary>
    private Int32 ReadInt () {
      uint value = 0;
      uint x;
      uint b;
      uint i = 0;
      do {
        x = ReadByte();
        b = x >> 7;
        x &= 0x7f;
        value = (value << 7) + x;
        i++;
      } while (b == 1 && i < 3);
      if (b == 1) {
        value = (value << 8) + ReadByte();
      }
      // A value built from four bytes has 29 bits; when bit 28 is set it is sign-extended so the
      // int comes out negative.
      if (i == 3 && (value & 0x10000000) > 0) {
        value |= 0xE0000000;
      }
      int result = (Int32)value;

      return result;
    }

    private double ReadFloat () {
      Int64 words = 0;
      // The eight bytes form a big-endian IEEE 754 double, read most significant byte first.
      for (int i=0; i<8; i++) {
        words = (words << 8) + ReadByte();
      }
      double result = BitConverter.Int64BitsToDouble(words);

      return result;
    }

    private String ReadString () {
      int len = ReadInt();
      // The low bit is 1 for an inline string whose byte length is the remaining bits, or 0 for an
      // index into stringlist.
      int key = len & 1;
      len /= 2;
      string result;
      if (key == 1) {
        byte[] bytes = new byte[len];
        for (int i=0; i<len; i++) { bytes[i] = ReadByte(); }
        result = System.Text.Encoding.UTF8.GetString(bytes); // AMF3 strings are UTF-8
        // Empty strings are never stored, so they do not take up a reference index.
        if (result != string.Empty) { stringlist.Add(result); }
      }
      else {
        result = stringlist[len];
      }

      return result;
    }

    private DateTime ReadDate () {
      Int32 key;
      if(((key = ReadInt()) & 1) == 1) {
        // The inline value is milliseconds since 1970-01-01; the DateTime is built without a
        // DateTimeKind.
        DateTime result = new DateTime (1970, 1, 1, 0, 0, 0, 0);
        double dateValue = ReadFloat();
        result = result.AddMilliseconds(dateValue);
        objectlist.Add(result);
        return result;
      }
      else {
        // Dates share the object table with arrays, objects and byte arrays, so the cast depends
        // on the sender's index pointing at a date.
        return (DateTime)objectlist[key >> 1];
      }
    }

    private List<object> ReadArray () {
      List<object> array = new List<object>();
      int header = ReadInt();
      int count = header / 2;
      if ((header & 1) == 1) {
        // One byte is read and discarded before the dense elements.
        ReadByte();
        // The array is registered before its elements are read, so an element can refer back to
        // the array that contains it.
        objectlist.Add(array);
        for (int i=0; i<count; i++) {
          object data = ReadData();
          array.Add(data);
        }
        return array;
      }
      else return (List<object>)objectlist[count];
    }

    private Dictionary<string, object> ReadObject () {
      Dictionary<string, object> obj = new Dictionary<string, object>();
      Int32 index;
		  if(((index = ReadInt()) & 1) == 1) {
        // Bit 0 of head shows inline traits. Bit 2 is the dynamic flag and head >> 3 is the sealed
        // member count; for example 0x0B gives head 5, which is dynamic with no sealed members.
        int head = index >> 1;
        (List<string> sealedNames, bool dynamic) traits;
        if ((head & 1) == 1) {
				  // The class name is read so the stream advances, but it is not kept.
				  string name = ReadString();
          traits = (new List<string>(), ((head >> 2) & 1) == 1);
          for (int i=0; i<head >> 3; i++) { traits.sealedNames.Add(ReadString()); }
          traitslist.Add(traits);
        }
        else {
          traits = traitslist[head >> 1];
        }
        objectlist.Add(obj);
        foreach (string n in traits.sealedNames) { obj[n] = ReadData(); }
			  // Dynamic members continue until an empty name; Dictionary.Add throws if a name
			  // repeats a key already present.
			  for(string n=traits.dynamic ? ReadString() : null; n!=null && n.Length>0; n=ReadString()) {
				  obj.Add(n, ReadData());
			  }
        return obj;
      }
      else {
        return (Dictionary<string, object>)objectlist[index >> 1];
      }
    }

    // XML travels as a byte array does (in the object table) and is UTF-8 text
    private string ReadXMLString () {
      // Both XML markers use the byte-array layout, so the raw bytes, not the string, go into the
      // object table.
      return System.Text.Encoding.UTF8.GetString(ReadByteArray());
    }

    private byte[] ReadByteArray () {
      Int32 key;
      if(((key = ReadInt()) & 1) == 1) {
        // key >> 1 is the byte count, and an inline array of length zero still takes an
        // object-table slot.
        byte[] bytes = new byte[key >> 1];
        for (int i=0; i<bytes.Length; i++) { bytes[i] = ReadByte(); }
        objectlist.Add(bytes);
        return bytes;
      }
      else {
        return (byte[])objectlist[key >> 1];
      }
    }
  }
}
