/*
 * Shows up to three round results as icons on a panel: SetRoundIcons assigns each slot,
 * AnimateIcons plays their animations in sequence, and ClearRoundIcons resets them for reuse. The
 * CanvasGroup found in Awake, if present, sets panel opacity.
 */
using System;
using System.Collections.Generic;
using Pellabex.Extensions;
using UnityEngine;

namespace Pellabex.Quaneno {
	public class RoundResultsPanel : MonoBehaviour {

		[SerializeField] private ResultIconView[] roundIcons;
		private ResultIconViewType[] roundResults;
		private CanvasGroup canvasGroup;

		private void Awake() {
			canvasGroup = this.GetComponent<CanvasGroup> ();
		}

		private void SetRoundIcon(int roundNumber, ResultIconViewType resultIconViewType) {
			roundIcons [roundNumber].SetIcon (resultIconViewType, true);
		}

		public void SetRoundIcons(ResultIconViewType[] roundResults) {
			for (int i = 0; i < 3; i++) {
				// Missing entries become Loss: two results fill slots 0 and 1, slot 2 shows Loss;
				// entries past three are ignored.
				SetRoundIcon (i, i < roundResults.Length ? roundResults[i] : ResultIconViewType.Loss);
			}
		}

		public void ClearRoundIcons() {
			for (int i = 0; i < 3; i++) {
				roundIcons[i].HideAll ();
				roundIcons[i].Show ();
			}

			if (canvasGroup != null) {
				canvasGroup.alpha = 1;
			}
		}

		public void AnimateIcons(Action onComplete) {
			var tween1 = roundIcons [0].AnimateIcon();
			var tween2 = roundIcons [1].AnimateIcon ();
			var tween3 = roundIcons [2].AnimateIcon ();

			var tweenChain = new GoTweenChain ();
			tweenChain.setOnCompleteHandler ((t) => {
				onComplete();
			});

			// Appending in order runs the tweens one after another, so onComplete fires only after
			// the third finishes.
			tweenChain.append (tween1);
			tweenChain.append (tween2);
			tweenChain.append (tween3);

			tweenChain.play ();
		}

		public void Fade() {
			if (canvasGroup != null) {
				canvasGroup.alphaTo (1, 0, false);
			}
		}

		public List<GameObject> GetIcons() {
			var returnList = new List<GameObject> ();
			// Walks every icon view, not just three, skipping null icons.
			for (int i = 0; i < roundIcons.Length; i++) {
				GameObject iconObject = roundIcons [i].GetIcon ();
				if (iconObject != null) {
					returnList.Add (iconObject);
				}
			}
			return returnList;
		}

		public void HideEmptyIcons() {
			for (int i = 0; i < 3; i++) {
				roundIcons [i].HideIfEmpty ();
			}
		}
	}
}
