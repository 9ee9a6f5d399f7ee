/*
 * Hides all characters at Start, then shows one more character each time LateUpdate finds tick
 * above 10. tick then resets to 0, so a character appears about every twelfth frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro.Writers
{
    public class TMP_Writer_Limit : TMP_Writer
    {
        string originalNonHTMLText;
        int visibleCount = 0;
        private int tick;


        void Start()
        {
            textComponent.maxVisibleCharacters = visibleCount;
        }


        void LateUpdate()
        {
            if (tick++ > 10)
            {
                tick = 0;
                visibleCount += 1;
                textComponent.maxVisibleCharacters = visibleCount;
            }
        }
    }
}
