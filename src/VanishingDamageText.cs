using UnityEngine;

/// <summary>
/// A floating damage number: it rises riseDistance over lifeTime seconds while fading out, then
/// destroys itself.
/// </summary>
public class VanishingDamageText : MonoBehaviour
{
	[SerializeField] private float lifeTime = 1f;
	[SerializeField] private float riseDistance = 50f;
	[SerializeField] private CanvasGroup canvasGroup;

	private float time;
	private Vector3 startPosition;
	private bool running;

	public void Initialise()
	{
		time = 0f;
		startPosition = transform.localPosition;
		running = true;
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 1f;
		}
	}

	private void Update()
	{
		if (!running)
		{
			return;
		}

		time += Time.deltaTime;
		float t = Mathf.Clamp01(time / lifeTime);
		transform.localPosition = startPosition + new Vector3(0f, riseDistance * t, 0f);
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 1f - t;
		}
		if (t >= 1f)
		{
			running = false;
			Destroy(gameObject);
		}
	}
}
