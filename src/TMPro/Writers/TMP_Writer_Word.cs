/*
 * Reveals text a whole word at a time. A coroutine started from Start walks textInfo.wordInfo, and
 * maxVisibleCharacters only moves to the end of a finished word, so partly revealed words stay
 * hidden. With consistentWordSpeed each word takes one step of speedPerWord. Otherwise
 * characterCounter moves one character per step of speedPerCharacter, so longer words take more
 * steps. Write stops any running reveal and starts again from the first word.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace TMPro.Writers
{

    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMP_Writer_Word : TMP_Writer
    {
        string originalNonHTMLText;
        [SerializeField]
        private bool consistentWordSpeed;
        [SerializeField]
        private float speedPerWord = .1f;
        [SerializeField]
        private float speedPerCharacter = .05f;
        Coroutine writeCoroutine;

        void Start()
        {
            Write();
        }

        public override void Write()
        {
            if (writeCoroutine != null)
                StopCoroutine(writeCoroutine);
            writeCoroutine = StartCoroutine(WriteCharacters());
        }

        IEnumerator WriteCharacters()
        {
            // characterCounter is the next character index to consume. lastWordCharIndex is the
            // exclusive end of the last completed word and is the only value ever shown.
            int characterCounter = 0;
            int wordCounter = 0;
            int lastWordCharIndex = 0;
            while (true)
            {
                TMP_WordInfo currentWord = textComponent.textInfo.wordInfo[wordCounter];
                // This is set before the end check, so each step shows text only up to the last
                // completed word.
                textComponent.maxVisibleCharacters = lastWordCharIndex;

                // if everything is shown, we're finished.
                if (characterCounter == textComponent.textInfo.characterCount)
                {
                    textComponent.maxVisibleCharacters = textComponent.textInfo.characterCount;
                    break;
                }
                if (currentWord.characterCount > 0)
                {
                    if (consistentWordSpeed)
                    {
                        // show each letter in the word.
                        while (true)
                        {
                            // The inner loop jumps characterCounter straight past the word. For
                            // example, when the previous word ended at index 2 and this word spans
                            // 4 to 7, the counter goes 3, 4, 5, 6, 7, 8, and characters 0 to 7
                            // appear on the next pass.
                            characterCounter++;

                            if (characterCounter > currentWord.lastCharacterIndex)
                            {
                                lastWordCharIndex = characterCounter;
                                wordCounter++;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // show a new character
                        characterCounter++;
                        // The word is finished only once the counter passes its last index. Until
                        // then wordCounter stays put and the same word is read again on the next
                        // step.
                        if (characterCounter > currentWord.lastCharacterIndex)
                        {
                            lastWordCharIndex = characterCounter;
                            wordCounter++;
                        }
                    }
                }
                // the last word has no characters, meaning the end of the line so we can just show all the text.
                else
                {
                    textComponent.maxVisibleCharacters = textComponent.textInfo.characterCount;
                    break;
                }

                // The delay follows the chosen mode, one speedPerWord per word or one
                // speedPerCharacter per character step.
                yield return new WaitForSeconds(consistentWordSpeed ? speedPerWord : speedPerCharacter);
            }
        }


    }

}
