/*
 * Shows a text bubble by activating its object and writing the given text, hides it by
 * deactivating, and enables effect-tag rendering once on wake.
 */
using UnityEngine;
using TMPro;

namespace Pellabex.Quaneno
{
	public class EmoteTextBubbleView : MonoBehaviour
	{
        [SerializeField]
        TextMeshProUGUI bodyTextField;

        private void Awake()
        {
            bodyTextField.renderFXTags = true;
        }

        public void Hide()
		{
            gameObject.SetActive(false);
        }

        public void Show(string description)
		{
            gameObject.SetActive(true);
            bodyTextField.text = description;
        }
	}
}
