/*
 * Controls a results panel holding a fixed array of user portraits, plus a slide-in animation for
 * the user info panel. ClearPortraits blanks and hides every slot, and SetPortrait then fills and
 * reveals one slot. AnimateUserInfoPanel moves the panel from a given x offset and raises
 * UserInfoAnimationComplete when the move finishes. Hide and Show toggle the whole panel's
 * GameObject.
 */
using Pellabex.Assets;
using Pellabex.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class MultipleUsersResultsPanel : MonoBehaviour
	{
        public delegate void AnimationCompleteEventHandler();
        public event AnimationCompleteEventHandler UserInfoAnimationComplete;
        public event AnimationCompleteEventHandler RoundResultAnimationComplete;

        [SerializeField]
        private Image[] portraits;

        public void ClearPortraits()
        {
            for (int i = 0; i < portraits.Length; i++)
            {
                portraits[i].sprite = null;
                // Both the portrait and its parent object are hidden, so an empty slot leaves no
                // visible frame.
                portraits[i].transform.parent.gameObject.SetActive(false);
                portraits[i].gameObject.SetActive(false);
            }
        }

        public void SetPortrait(int index, string portraitAssetId)
        {
            // An index at or past the array length is ignored rather than throwing, so calling
            // with more users than slots shows only the first ones.
            if (portraits.Length > index)
            {
                portraits[index].sprite = AssetManager.GetUnityAsset<Sprite>(portraitAssetId);
                portraits[index].transform.parent.gameObject.SetActive(true);
                portraits[index].gameObject.SetActive(true);
            }
        }

        public void AnimateUserInfoPanel(float from)
        {
            // The BackOut ease overshoots slightly before settling, and the listeners are notified
            // before the tween is destroyed.
            GoTweenConfig consumeTweenConfig = new GoTweenConfig()
                    .setEaseType(GoEaseType.BackOut)
                    .onComplete(t =>
                    {
                        if (UserInfoAnimationComplete != null)
                        {
                            UserInfoAnimationComplete();
                        }

                        t.destroy();
                    });       

            (this.transform as RectTransform).anchoredPositionFrom(1, new Vector2(from, 0), consumeTweenConfig, true);
        }

        /// <summary>
        /// Hide deactivates this GameObject, which also stops any running Update on it.
        /// </summary>
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }
	}
}
