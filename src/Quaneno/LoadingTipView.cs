/*
 * Shows one localised loading tip at a time from the static model's SMLoadingTip entries.
 * LoadLoadingTips must run before RandomizeTip or NextTip, since both index the list it fills. It
 * starts on a random tip, and NextTip then steps forward, wrapping to the first tip after the
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Extensions;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class LoadingTipView : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI displayedTip;

		private List<SMLoadingTip> loadingTips;
		private int tipIndex;

		public void LoadLoadingTips()
		{
			var staticModel = StaticModelManager.GetStaticModel<SMLoadingTip>();
			loadingTips = new List<SMLoadingTip>();
			loadingTips = staticModel.Values.ToList();
            
			RandomizeTip();
		}

		public void RandomizeTip()
		{
			System.Random rnd = new System.Random();
			// Next(Count) returns a value from 0 to Count − 1.
			tipIndex = rnd.Next(loadingTips.Count);

			DisplayTip();
		}

		public void NextTip()
		{
			tipIndex++;
			if(tipIndex >= loadingTips.Count) tipIndex = 0;
            
			DisplayTip();
		}

		void DisplayTip()
		{
			// Force image to reload to prevent it from being distorted when changed
			gameObject.SetActive(false);
            
			var tip = loadingTips[tipIndex];
			var locString = LocalisationManager.GetLocale(tip.Tip.Id);
			SetTipText(locString);

			gameObject.SetActive(true);
		}

		void SetTipText(string tipText)
		{
			displayedTip.text = tipText;
		}
	}
}
