/*
 * Runs a slide-in panel that shows tutorial chapter progress. Init sets the localized text, lights
 * meters for earlier chapters and slides the panel in. Half a second after the slide ends, the
 * current chapter's meter is added. After another 1.5 seconds OnComplete fires, except on the
 * final chapter, where icons and text change and particles play before OnComplete fires 3 seconds
 * later.
 */
using Pellabex.Extensions;
using Pellabex.Utils;
using System;
using TMPro;
using UnityEngine;

// Used to add new chapter progress and then on complete, play rank up effect and update training text
namespace Pellabex.Quaneno
{
	public class TutorialProgressResultView : MonoBehaviour
	{
		public event Action OnComplete;

		[SerializeField]
		private TextMeshProUGUI titleText;

		[SerializeField]
		private TextMeshProUGUI contentText;

		[SerializeField]
		private UnityEngine.UI.Image[] meterGroup;

		[SerializeField]
		private TextMeshProUGUI chapterProgressText;

		[SerializeField]
		private GameObject trainingIcon;

		[SerializeField]
		private GameObject rankIcon;

		[SerializeField]
		private GameObject rankUpFX;

		public void Init()
		{
			titleText.SetLocale("training_progress_title");
			contentText.SetLocale("training_progress_content");

			rankUpFX.SetActive(false);
			SetInitialProgressMeter();

			SlideIn();
		}

		private void SlideIn()
		{
			RectTransform rTransform = transform as RectTransform;
			// Setting x to 0 first means the relative From tween starts 900 units left of x=0 and
			// ends at x=0.
			rTransform.anchoredPosition = new Vector2(0, rTransform.anchoredPosition.y);

			GoTween tween = rTransform.anchoredPositionFrom(0.5f, new Vector2(-900, 0), true);
			tween.easeType = GoEaseType.SineOut;
			tween.setOnCompleteHandler(OnSlideInComplete);
		}

		private void OnSlideInComplete(AbstractGoTween tween)
		{
			tween.destroy();
			CoroutineManager.Instance.DelayCall(AddNextProgressMeter, 0.5f);
		}

		private void AddNextProgressMeter()
		{
			// With mapNodeIndex 3, meter slot 2 is lit and the text reads 3 over the chapter
			// count.
			AddProgressMeter(Global.mapNodeIndex - 1);

			// Play rank up effect when the last chapter progress is added
			if (Global.mapNodeIndex == Global.TutorialChapterCount)
			{
				CoroutineManager.Instance.DelayCall(OnTutorialComplete, 1.5f);
			}
			else
			{
				CoroutineManager.Instance.DelayCall(OnProgressComplete, 1.5f);
			}
		}

		private void OnTutorialComplete()
		{
			// Turns every meter's child effects off and back on before the rank-up plays.
			DisableAllEffects();
			EnableAllEffects();

			HideTrainingIcon();
			ShowRankIcon();
			UpdateTrainingText();
			PlayRankUpEffect();

			CoroutineManager.Instance.DelayCall(OnProgressComplete, 3f);
		}

		private void PlayRankUpEffect()
		{
			rankUpFX.SetActive(true);

			ParticleSystem ps = rankUpFX.GetComponent<ParticleSystem>();
			// Clear before Play so the burst starts fresh even if particles remain from an earlier
			// play.
			ps.Clear();
			ps.Play();
		}

		private void OnProgressComplete()
		{
			DisableAllEffects();
			if (OnComplete != null)
			{
				OnComplete();
			}
		}

		public void SlideOut()
		{
			// Moves 900 units right of the current position over one second.
			GoTween tween = (transform as RectTransform).anchoredPositionTo(1, new Vector2(900, 0), true);
			tween.easeType = GoEaseType.SineOut;
		}

		public void AddProgressMeter(int index)
		{
			// The index must fall inside meterGroup, or the array access throws.
			meterGroup[index].enabled = true;
			meterGroup[index].EnableAllChildren();
			chapterProgressText.text = (index + 1) + "/" + Global.TutorialChapterCount;
		}

		public void SetInitialProgressMeter()
		{
			for (int i = 0; i < meterGroup.Length; i++)
			{
				// Only chapters before the current one start lit, so mapNodeIndex 3 enables slots
				// 0 and 1.
				meterGroup[i].enabled = (i < Global.mapNodeIndex - 1);
			}

			int value = (Global.mapNodeIndex - 1);
			chapterProgressText.text = value + "/" + Global.TutorialChapterCount;
		}

		private void DisableAllEffects()
		{
			for (int i = 0; i < meterGroup.Length; i++)
			{
				meterGroup[i].DisableAllChildren();
			}
		}

		private void EnableAllEffects()
		{
			for (int i = 0; i < meterGroup.Length; i++)
			{
				meterGroup[i].EnableAllChildren();
			}
		}

		private void HideTrainingIcon()
		{
			trainingIcon.SetActive(false);
		}

		private void ShowRankIcon()
		{
			rankIcon.SetActive(true);
		}

		private void UpdateTrainingText()
		{
			titleText.SetLocale("multiplayer_unlocked_title", true);
			contentText.SetLocale("multiplayer_unlocked_content");
		}
	}
}
