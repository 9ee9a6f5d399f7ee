// Stand-in for UnityEngine's TextAsset (a text or bytes file loaded through Resources).
using System.Text;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		byte[] m_Bytes = new byte[0];

		public TextAsset() { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

		public string text => Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;
		public override string ToString() => text;
	}
}
