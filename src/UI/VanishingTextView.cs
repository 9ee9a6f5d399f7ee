using Pellabex.Quaneno;
using TMPro;
using UnityEngine;

namespace Pellabex.UI
{
	/// <summary>
	/// A short notice that stays frameFadeDelay frames, then fades, its alpha multiplied by
	/// fadeFactor each frame, and destroys itself once faded.
	/// </summary>
	public class VanishingTextView : MonoBehaviour
	{
		private const float MIN_ALPHA = 0.01f;

		[SerializeField]
		private TextMeshProUGUI text;

		public int frameFadeDelay = 60;
		public float fadeFactor = 0.95f;

		private int frames;

		public void Init(string content)
		{
			text.text = content;
			frames = 0;
			SetAlpha(1f);
		}

		public void Init(string localeKey, string param)
		{
			Init(LocalisationManager.GetFormattedLocale(localeKey, param));
		}

		private void Update()
		{
			frames++;
			if (frames <= frameFadeDelay)
			{
				return;
			}

			SetAlpha(text.color.a * fadeFactor);
			if (text.color.a < MIN_ALPHA)
			{
				Destroy(gameObject);
			}
		}

		private void SetAlpha(float alpha)
		{
			Color color = text.color;
			color.a = alpha;
			text.color = color;
		}
	}
}
