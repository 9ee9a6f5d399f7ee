/*
 * Declares inspector switches for showing characters, words, links, lines, mesh bounds and text
 * bounds, a two-line stats text field, and cached references to a text component and a transform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro.Examples
{
    [ExecuteInEditMode]
    public class TMP_TextInfoDebugTool : MonoBehaviour {


        public bool ShowCharacters;
        public bool ShowWords;
        public bool ShowLinks;
        public bool ShowLines;
        public bool ShowMeshBounds;
        public bool ShowTextBounds;


        [Space(10)]
        [TextArea(2,2)]
        public string ObjectStats;

        private TMP_Text m_TextComponent;
        private Transform m_Transform;
    }
}
