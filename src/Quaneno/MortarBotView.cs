/*
 * Adds mortar-bot animation, firing effects and a departure sequence to BotView. Initialize
 * subscribes to the bot's PreFireMortar and FireMortar events, which trigger the shoot animation
 * and the puff particles. The animator stays at speed 0 and advances only in UpdateAll, by one
 * 1/60 s step scaled by Time.timeScale.
 */
using Pellabex.Audio;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class MortarBotView : BotView
	{
		[SerializeField] private Animator animator;
		[SerializeField] private ParticleSystem puffParticleSystem;

		private Enjin.MortarBot mortarBot;
		private bool death;
		private Coroutine flyCoroutine;
		private Coroutine deathCoroutine;
		
		void Start()
		{
			animator.speed = 0;
		}

		public override void Initialize(Enjin.Bot bot, bool levitate)
		{
			base.Initialize(bot, levitate);
			InitialiseMortar();
		}

		void InitialiseMortar()
		{
			// The bot must be a MortarBot; with any other type mortarBot is null and the
			// subscriptions below throw.
			mortarBot = bot as Enjin.MortarBot;
			
			mortarBot.FireMortar += OnFireMortar;
			mortarBot.PreFireMortar += OnPreFireMortar;

			animator.enabled = true;
			animator.Play("landing");
		}

		void OnPreFireMortar(Enjin.Bot source, Enjin.MoveEventMortar ev)
		{
			animator.SetTrigger("Shoot");
		}

		void OnFireMortar(Enjin.Bot source, Enjin.MoveEventMortar ev)
		{
			puffParticleSystem.Play(true);
		}
		
		protected override void Update()
		{
			// After death, position syncing stops so the fly-away tween on the transform is not
			// overwritten by the bot's position.
			if (death == true) return;
			base.Update();
		}

		public override void ResetForFightEffectPool()
		{
			animator.ResetTrigger("Die");
			// Rebind returns the animator to its default state; Initialize enables it again and
			// plays landing.
			animator.Rebind();
			animator.enabled = false;
			
			base.ResetForFightEffectPool();

			death = false;
			
			ShowHealthBar();

			if (flyCoroutine != null)
			{
				CoroutineManager.Instance.StopCoroutine(flyCoroutine);
				flyCoroutine = null;
			}

			if (deathCoroutine != null)
			{
				CoroutineManager.Instance.StopCoroutine(deathCoroutine);
				deathCoroutine = null;
			}
		}
		
		protected override void Bot_OnDestroyed(Enjin.Bot bot)
		{
			AudioManager.TriggerAudioEvent("SFX_Mortarbot_Leave");
			
			death = true;

			HideHealthBar();
			animator.SetTrigger("Die");

			// The fly tween starts 1.16 s after death and moves the view by (0, 10, 0) over 1 s;
			// the release follows at 2.30 s, after the tween has ended.
			float timetofly = 1.16f;
			flyCoroutine = CoroutineManager.Instance.DelayCall(
				() =>
				{
					var tween = transform.positionTo(1.0f, new Vector3(0, 10, 0), true);
					tween.easeType = GoEaseType.QuadIn;
					flyCoroutine = null;
				}, 
				timetofly);
			
			deathCoroutine = CoroutineManager.Instance.DelayCall(
				() =>
				{
					ReleaseObjects();
					deathCoroutine = null;
				}, 
				timetofly + 1.14f);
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
