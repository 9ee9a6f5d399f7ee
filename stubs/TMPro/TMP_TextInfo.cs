// Stand-in for TextMeshPro's text info structures (TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo, TMP_WordInfo, TMP_LineInfo) as the game's effects read them.
using System;
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public TMP_Text textComponent;
		public int characterCount;
		public int spriteCount;
		public int spaceCount;
		public int wordCount;
		public int linkCount;
		public int lineCount;
		public int pageCount = 1;
		public int materialCount = 1;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
		public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
		public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo() };

		public TMP_TextInfo() { }
		public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

		public void Clear()
		{
			characterCount = spriteCount = spaceCount = wordCount = linkCount = lineCount = 0;
		}

		public TMP_MeshInfo[] CopyMeshInfoVertexData()
		{
			var copy = new TMP_MeshInfo[meshInfo.Length];
			for (int i = 0; i < meshInfo.Length; i++)
			{
				var m = meshInfo[i];
				copy[i] = new TMP_MeshInfo
				{
					mesh = m.mesh, vertexCount = m.vertexCount,
					vertices = (Vector3[])m.vertices?.Clone(), uvs0 = (Vector2[])m.uvs0?.Clone(),
					uvs2 = (Vector2[])m.uvs2?.Clone(), colors32 = (Color32[])m.colors32?.Clone()
				};
			}
			return copy;
		}
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public TMP_TextElement textElement;
		public int materialReferenceIndex;
		public bool isUsingAlternateTypeface;
		public float pointSize;
		public int lineNumber;
		public int pageNumber;
		public int vertexIndex;
		public Vector3 topLeft;
		public Vector3 bottomLeft;
		public Vector3 topRight;
		public Vector3 bottomRight;
		public float origin;
		public float ascender;
		public float baseLine;
		public float descender;
		public float xAdvance;
		public float aspectRatio;
		public float scale;
		public Color32 color;
		public FontStyles style;
		public bool isVisible;
	}

	public class TMP_MeshInfo
	{
		public Mesh mesh = new Mesh();
		public int vertexCount;
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uvs0 = new Vector2[0];
		public Vector2[] uvs2 = new Vector2[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
	}

	public struct TMP_WordInfo
	{
		public TMP_Text textComponent;
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public int characterCount;
		public string GetWord()
		{
			var chars = new char[characterCount];
			for (int i = 0; i < characterCount; i++) chars[i] = textComponent.textInfo.characterInfo[firstCharacterIndex + i].character;
			return new string(chars);
		}
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int visibleCharacterCount;
		public int spaceCount;
		public int wordCount;
		public int firstCharacterIndex;
		public int firstVisibleCharacterIndex;
		public int lastCharacterIndex;
		public int lastVisibleCharacterIndex;
		public float length;
		public float lineHeight;
		public float ascender;
		public float baseline;
		public float descender;
		public float width;
	}

	public struct TMP_LinkInfo
	{
		public TMP_Text textComponent;
		public int hashCode;
		public int linkIdFirstCharacterIndex;
		public int linkIdLength;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		/// <summary>
		/// Gives an empty string in this stub, as does GetLinkText below; TextMeshPro returns the
		/// link's ID or text read from the text's characters.
		/// </summary>
		public string GetLinkID() => "";
		public string GetLinkText() => "";
	}

	public class TMP_TextElement { }
}
