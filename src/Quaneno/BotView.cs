/*
 * Mirrors a simulated bot into the scene. Initialize stores the bot, records its starting health
 * and subscribes to its destruction, and from then on Update copies the bot's position (divided by
 * 100) and remaining health fraction onto the transform and slider each frame. When the bot is
 * destroyed, ReleaseObjects raises BotDestroyed and returns the attached item and this object to
 * FightEffectPoolManager. ResetForFightEffectPool clears the per-bot state so the pooled object
 * can be initialised again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class BotView : MonoBehaviour, IVfxPooledObject
	{
		[SerializeField] protected Slider healthSlider;
		[SerializeField] protected GameObject healthBarContainer;

		public delegate void BotDestroyedEventHandler(BotView source);
		public event BotDestroyedEventHandler BotDestroyed;

		protected Enjin.Bot 	bot;
		Vector3					position;
		bool					initialised;
		/// <summary>
		/// Health at initialisation; Update divides current health by it, so a bot at 30 of 120
		/// shows the slider at 0.25.
		/// </summary>
		int						startHealth;

		GameObject				item;

		public virtual void Initialize(Enjin.Bot bot, bool levitate)
		{
			this.bot = bot;
			startHealth = bot.Health;
			
			healthSlider.minValue = 0f;
			healthSlider.maxValue = 1.0f;
			healthSlider.value = 1.0f;

			bot.OnDestroyed += Bot_OnDestroyed;
			
			position = new Vector3(bot.Position.x/100.0f, bot.Position.y/100.0f, 0);
			transform.localPosition = position;
			
			initialised = true;
		}

		protected virtual void Bot_OnDestroyed(Enjin.Bot bot)
		{
			ReleaseObjects();
		}

		protected void ReleaseObjects()
		{
			if (BotDestroyed != null) BotDestroyed(this);
			
			if(item != null) FightEffectPoolManager.Release(item);
			
			FightEffectPoolManager.Release(gameObject);
		}

		protected virtual void Update()
		{
			// Skips work before Initialize and again after a pool reset, when bot is null.
			if (initialised == false) return;
			
			var newPos = new Vector3(bot.Position.x/100.0f, bot.Position.y/100.0f, bot.Position.z/100.0f);
			position = newPos;
			transform.localPosition = position;
			
			healthSlider.value = (float)bot.Health/startHealth;
		}
		
		public virtual void ResetForFightEffectPool()
		{
			bot = null;
			position = Vector3.zero;
			initialised = false;
			item = null;
		}
		
		public void AddItem(GameObject go)
		{
			item = go;
		}

		public virtual void UpdateAll() { }

		protected void HideHealthBar()
		{
			healthBarContainer.SetActive(false);
		}

		protected void ShowHealthBar()
		{
			healthBarContainer.SetActive(true);
		}
	}
}
