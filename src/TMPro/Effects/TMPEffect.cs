/*
 * Base for text effects on the same GameObject as a TMP_Text. Each effect keeps character ranges,
 * opened by StartRange and closed by EndRange. ProcessAllCharacters passes every character index
 * that falls inside a range to the subclass's ProcessCharacter. Awake must run before Start,
 * because Start reads textInfo from the component Awake finds. While enabled, the effect listens
 * to TMP's text-changed event and flags changes to its own text.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using System;

namespace TMPro.Effects
{
    public abstract class TMP_Effect : MonoBehaviour
    {
        public string id;
        protected TMP_Text textComponent;
        protected TMP_TextInfo textInfo;
        /// <summary>
        /// Set to true by onTextChanged; nothing here clears it.
        /// </summary>
        protected bool hasTextChanged;
        public List<RegionRange> ranges = new List<RegionRange>();

        protected virtual void Awake()
        {
            TMP_Effect_Manager.LoadDefaultSettings();

            this.textComponent = GetComponent<TMP_Text>();
        }

        protected virtual void Start()
        {
            // Get references to our TMP_Text.
            textInfo = textComponent.textInfo;
        }

        protected virtual void OnEnable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(onTextChanged);
        }

        protected virtual void OnDisable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(onTextChanged);
        }

        protected virtual void onTextChanged(UnityEngine.Object o)
        {
            if (o == textComponent)
            {
                hasTextChanged = true;
            }
        }

        public void StartRange(int characterIndex)
        {
            RegionRange range = new RegionRange(characterIndex);

            ranges.Add(range);
        }

        /// <summary>
        /// Closes the most recently opened range, so StartRange must come first; with an empty list
        /// this throws. An end at or before the start, e.g. start 4 and end 4, drops the range.
        /// Afterwards every later range with the same bounds is removed and the first is kept: two
        /// [2,6) ranges leave one.
        /// </summary>
        public void EndRange(int characterIndex)
        {
            RegionRange range = ranges[ranges.Count - 1];

            //this was an empty character
            if (characterIndex <= range.start)
            {
                ranges.RemoveAt(ranges.Count - 1);
            }
            else
            {
                range.end = characterIndex;

                List<RegionRange> regionsToRemove = new List<RegionRange>();

                for (int x = 0; x < ranges.Count; x++)
                {
                    RegionRange outer = ranges[x];

                    for (int y = x; y < ranges.Count; y++)
                    {
                        if (x == y)
                        { continue; }

                        RegionRange inner = ranges[y];

                        if (outer.start == inner.start && outer.end == inner.end)
                        {
                            regionsToRemove.Add(inner);
                        }
                    }
                }

                for (int x = 0; x < regionsToRemove.Count; x++)
                {
                    ranges.Remove(regionsToRemove[x]);
                }
            }
        }

        /// <summary>
        /// With no ranges it returns 0, so every character counts as in range. Otherwise it returns
        /// the first range that holds the index, or -1 if none does; range [2,5) covers 2, 3 and 4.
        /// </summary>
        protected int GetSpanIndex(int characterIndex)
        {
            if (ranges.Count == 0)
            { return 0; }

            for (int r = 0; r < ranges.Count; r++)
            {
                if (characterIndex >= ranges[r].start && characterIndex < ranges[r].end)
                {
                    return r;
                }
            }

            return -1;
        }

        protected bool IsInRange(int characterIndex)
        {
            return GetSpanIndex(characterIndex) > -1;
        }

        protected void ProcessAllCharacters()
        {
            // Walks the whole characterInfo array, not only textInfo.characterCount entries.
            for (int i=0; i < textInfo.characterInfo.Length; i++)
            {
                if (IsInRange(i))
                {
                    this.ProcessCharacter(i);
                }
            }
        }

        protected virtual void ProcessCharacter(int index)
        {
        }

        void OnApplicationQuit()
        {
            Destroy(this);
        }

        protected abstract void CopyValuesToInternal(TMP_Effect target);

        /// <summary>
        /// id is copied here, so subclasses copy only their own settings in CopyValuesToInternal.
        /// </summary>
        public void CopyValuesTo(TMP_Effect target)
        {
            target.id = this.id;

            this.CopyValuesToInternal(target);
        }
    }

    [Serializable]
    public class RegionRange
    {
        public int start;
        /// <summary>
        /// Excluded from the range, and 0 until EndRange sets it, so an open range that starts at 0
        /// or above matches no character.
        /// </summary>
        public int end;

        public RegionRange(int start)
        {
            this.start = start;
        }
    }
}
