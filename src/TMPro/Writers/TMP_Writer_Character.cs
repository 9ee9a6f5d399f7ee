/*
 * Reveals text one character at a time. Start calls Write, and Write runs a coroutine that raises
 * maxVisibleCharacters every characterInterval seconds. Calling Write again stops any running
 * reveal and starts over from zero, and OnDestroy stops the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace TMPro.Writers
{

    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMP_Writer_Character : TMP_Writer
    {
        Coroutine writeCoroutine;
        [SerializeField]
        private float characterInterval = .05f;

        public override void Write()
        {
            if (writeCoroutine != null)
                StopCoroutine(writeCoroutine);
            writeCoroutine = StartCoroutine(WriteCharacters());
        }

        void Start()
        {
            Write();
        }

        void OnDestroy()
        {
            if (writeCoroutine != null)
                StopCoroutine(writeCoroutine);
        }

        IEnumerator WriteCharacters()
        {
            int counter = 0;
            while (true)
            {
                // The modulo keeps the value between 0 and characterCount, and while counter
                // climbs toward characterCount it equals counter. For example, 5 characters give
                // the steps 0, 1, 2, 3, 4, 5, then the loop ends.
                int visibleCount = counter % (textComponent.textInfo.characterCount + 1);
                textComponent.maxVisibleCharacters = visibleCount;
                // if everything is shown, we're finished.
                if (counter == textComponent.textInfo.characterCount)
                {
                    break;
                }

                counter++;
                // The wait comes after the increment, so the first step of zero visible characters
                // is shown without delay.
                yield return new WaitForSeconds(characterInterval);
            }
        }
    }

}
