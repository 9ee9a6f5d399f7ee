/*
 * Displays an emote sprite in a bubble that pops from half to full scale, hides by deactivating
 * itself, and shows its caret only while on screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	[RequireComponent(typeof(RectTransform))]
	public class EmoteSpriteBubbleView : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private Image emoteEmptyImage;
		[SerializeField] private GameObject caret;
	
		private RectTransform rectTransform;

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		public void Show(Sprite sprite)
		{
			gameObject.SetActive(true);

			image.gameObject.SetActive(true);
			emoteEmptyImage.gameObject.SetActive(false);
			image.sprite = sprite;
			// Stops any running scale tween so that repeated Show calls restart cleanly from 0.5.
			Go.killAllTweensWithTarget(rectTransform);
			rectTransform.localScale = new Vector3(0.5f, 0.5f, 1f);
            // Ignores time scale, so the pop still plays while the time scale is zero.
            Go.to(rectTransform, 0.5f, new GoTweenConfig().scale(Vector3.one).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.ElasticOut));
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void UpdateState(bool onScreen)
		{
			caret.SetActive(onScreen);
		}
	}
}
