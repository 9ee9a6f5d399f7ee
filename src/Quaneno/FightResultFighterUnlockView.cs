/*
 * Shows an unlocked fighter's name and portrait and slides the panel in from the left. Init looks
 * the fighter up by id, writes the localised name and the unlocked title in upper case, sets the
 * portrait sprite, and starts the slide. When the tween finishes it is destroyed and OnComplete is
 * raised for any subscribers.
 */
using System;
using Pellabex.Assets;
using Pellabex.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class FightResultFighterUnlockView : MonoBehaviour
	{
		public event Action OnComplete;

		[SerializeField]
		private TextMeshProUGUI unlockedText;

		[SerializeField]
		private Image fighterPortrait;

		public void Init(string fighterId)
		{
			SMFighterClass fighter = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterId);
			// With a name of "Ryu" and a title of "Unlocked" the text reads "RYU UNLOCKED".
			unlockedText.text = LocalisationManager.GetLocale(fighter.Name.Id).ToUpper() + " " + LocalisationManager.GetLocale("fighter_unlocked_title").ToUpper();
			fighterPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(fighter.PortraitAsset.Id);

			SlideIn();
		}

		private void SlideIn()
		{
			RectTransform rtf = (this.transform as RectTransform);
			// Only x is reset to 0; y keeps its current value.
			rtf.anchoredPosition = new Vector2(0, rtf.anchoredPosition.y);

            // Animates over half a second from (-900, 0), easing with ExpoIn.
            GoTween slideInTween = rtf.anchoredPositionFrom(0.5f, new Vector2(-900, 0), true);
            slideInTween.easeType = GoEaseType.ExpoIn;
			slideInTween.setOnCompleteHandler(OnSlideInComplete);
        }

        private void OnSlideInComplete(AbstractGoTween tween)
        {
            tween.destroy();

            if (OnComplete != null)
            {
                OnComplete();
            }
        }
	}
}
