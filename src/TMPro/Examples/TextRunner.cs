/*
 * Every six seconds, sets a TextMeshProUGUI's text to a string with an fx tag and calls Write on
 * the TMP_Writer on the same GameObject.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using TMPro.Writers;

namespace TMPro.Examples

{
    public class TextRunner : MonoBehaviour
    {

        [SerializeField]
        private TextMeshProUGUI targetTextField;


        private void Start()
        {
            StartCoroutine(WriteText());
        }


        private IEnumerator WriteText()
        {
            while (true)
            {
                yield return new WaitForSeconds(6f);

                targetTextField.text = "a <fx=flash1>flash</fx> text";
                // Forcing a mesh update makes the new text parsed before Write is called.
                targetTextField.ForceMeshUpdate();

                TMP_Writer writer = targetTextField.GetComponent<TMP_Writer>();

                writer.Write();
            }
        }
    }
}
