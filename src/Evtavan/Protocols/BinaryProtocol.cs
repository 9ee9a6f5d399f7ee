using System;
using System.Collections.Generic;
using System.Text;

namespace Evtavan.Protocols
{
	/// <summary>
	/// Frames messages as a four-byte length followed by the payload. Decode reads the length least
	/// significant byte first.
	/// </summary>
	public class BinaryProtocol
	{
		byte[] message;
		int dataIndex;
		int length;
		/// <summary>
		/// States 0 to 3 read the prefix bytes; state 4 reads payload bytes.
		/// </summary>
		int state;

		public BinaryProtocol()
		{
			dataIndex = 0;
			state = 0;
		}

		/// <summary>
		/// Collects length-prefixed messages from the received bytes.
		/// </summary>
		/// <param name="data">Received bytes.</param>
		/// <returns>The messages completed by these bytes.</returns>
		public List<byte[]> Decode(byte[] data) {
			List<byte[]> result = new List<byte[]>();
			for (int i = 0; i < data.Length; i++) {
				byte b = data[i];
				switch (state) {
				case 0:
					length = b;
					state++;
					break;
				case 1:
					length += b * 256;
					state++;
					break;
				case 2:
					length += b * 65536;
					state++;
					break;
				case 3:
					// A top byte of 0x80 or more overflows the unchecked int, which gives a
					// negative length.
					length += b * 16777216;
					state++;
					dataIndex = 0;
					// A negative length drops the message, and reading resumes with a new prefix
					// at the next byte.
					if (length < 0) {
						length = 0;
						state = 0;
						break;
					}
					// the buffer grows with the bytes actually received instead of trusting the prefix up front
					message = new byte[Math.Min(length, data.Length - i - 1)];
					// A zero-length message is delivered at once as an empty array.
					if (length == 0) {
						state = 0;
						result.Add(message);
					}
					break;
				case 4:
					if (dataIndex == message.Length) {
						// Grows to double the size, or at least enough for the rest of this chunk,
						// but never past length. Example: length 10000 with 500 bytes held and a
						// 1024-byte chunk grows to min(10000, max(1000, 1524)) = 1524.
						Array.Resize(ref message, Math.Min(length, Math.Max(dataIndex * 2, dataIndex + data.Length - i)));
					}
					message[dataIndex] = b;
					dataIndex++;
					if (dataIndex == length) {
						length = 0;
						state = 0;
						result.Add(message);
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Prefixes the data with its length.
		/// </summary>
		/// <param name="data">The data to be encoded.</param>
		/// <returns>The length followed by the data.</returns>
		public byte[] Encode(byte[] data) {
			byte[] buffer = new byte[data.Length + 4];
			// BitConverter uses host byte order, which matches Decode on little-endian hosts.
			Buffer.BlockCopy (BitConverter.GetBytes (data.Length), 0, buffer, 0, 4);
			Buffer.BlockCopy(data, 0, buffer, 4, data.Length);
			return buffer;
		}
		public byte[] Encode(byte[] data, int offset, int length) {
			byte[] buffer = new byte[length + 4];
			Buffer.BlockCopy (BitConverter.GetBytes (length), 0, buffer, 0, 4);
			Buffer.BlockCopy(data, offset, buffer, 4, length);
			return buffer;
		}
	}
}
