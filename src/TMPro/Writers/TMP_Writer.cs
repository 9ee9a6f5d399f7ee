/*
 * Base component for revealing TextMeshProUGUI text. Awake caches the text component on the same
 * GameObject, and OnTextChanged is registered with the global text-changed event only while the
 * component is enabled. Subclasses override Write and OnTextChanged.
 */
using UnityEngine;

namespace TMPro.Writers
{
    public abstract class TMP_Writer : MonoBehaviour
    {
        protected TextMeshProUGUI textComponent;

        public virtual void Write()
        {
        }
        protected virtual void OnEnable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
        }

        protected virtual void OnTextChanged(Object obj)
        {

        }

        protected virtual void OnDisable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
        }
        void Awake()
        {
            textComponent = gameObject.GetComponent<TextMeshProUGUI>();
        }
    }

}
