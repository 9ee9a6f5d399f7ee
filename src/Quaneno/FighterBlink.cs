using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Eye blink of a fighter model: the closed-eyes object shows for closedTime seconds every
	/// interval seconds while enabled (idle, looping moves).
	/// </summary>
	public class FighterBlink : MonoBehaviour
	{
		[SerializeField]
		private GameObject closedEyes;

		[SerializeField]
		private float interval = 3f;

		[SerializeField]
		private float closedTime = 0.15f;

		private bool blinking;
		private float timer;

		public void Enable()
		{
			blinking = true;
		}

		public void Disable()
		{
			blinking = false;
			timer = 0f;
			SetClosed(false);
		}

		private void Update()
		{
			if (!blinking)
			{
				return;
			}

			timer += Time.deltaTime;
			if (timer >= interval + closedTime)
			{
				timer = 0f;
			}
			SetClosed(timer >= interval);
		}

		private void SetClosed(bool closed)
		{
			if (closedEyes != null)
			{
				closedEyes.SetActive(closed);
			}
		}
	}
}
