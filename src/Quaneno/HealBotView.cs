/*
 * Adds heal-bot animation and audio to BotView. The animator is frozen at speed 0 and advances
 * only when UpdateAll runs, one 1/60 s step scaled by Time.timeScale per call, so the animation
 * follows the caller's ticks rather than the frame rate. On destruction it plays the end sound,
 * hides the slider and effects, triggers the death animation and releases to the pool one second
 * later. A pool reset restores those objects and cancels any pending release.
 */
using Pellabex.Audio;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class HealBotView : BotView
	{
		[SerializeField] private Animator animator;
		[SerializeField] public Transform tailTransform;
		[SerializeField] private ParticleSystem[] effects;
		
		private Coroutine deathCoroutine;
		
		void Start()
		{
			animator.speed = 0;
		}

		public override void Initialize(Enjin.Bot bot, bool levitate)
		{
			base.Initialize(bot, levitate);
			animator.Play("stand");
			AudioManager.TriggerAudioEvent("SFX_Healbot_Use");
		}

		public override void ResetForFightEffectPool()
		{
			animator.ResetTrigger("Die");
			base.ResetForFightEffectPool();

			healthSlider.gameObject.SetActive(true);
			foreach (var effect in effects)
			{
				effect.gameObject.SetActive(true);
			}

			if (deathCoroutine != null)
			{
				CoroutineManager.Instance.StopCoroutine(deathCoroutine);
				deathCoroutine = null;
			}
		}

		protected override void Bot_OnDestroyed(Enjin.Bot bot)
		{
			AudioManager.TriggerAudioEvent("SFX_Healbot_End");
			
			healthSlider.gameObject.SetActive(false);

			foreach (var effect in effects)
			{
				effect.gameObject.SetActive(false);     
			}
			animator.SetTrigger("Die");
			deathCoroutine = CoroutineManager.Instance.DelayCall(
				() =>
				{
					ReleaseObjects();
					deathCoroutine = null;
				}, 
				1.0f);
		}
		
		public override void UpdateAll()
		{
			animator.speed = Time.timeScale;
			float frameTime = 1.0f / 60.0f;
			animator.Update(frameTime);
			animator.speed = 0;
		}
	}
}
