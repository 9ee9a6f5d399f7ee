using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The pooled death explosion of a scroller opponent: it burns the fighter away over
	/// burnDuration seconds, hides it, then raises BurnComplete, where a loot card may appear.
	/// </summary>
	public class DeathVfxTrigger : MonoBehaviour, IVfxPooledObject
	{
		[SerializeField]
		private float burnDuration = 1f;

		private FighterView fighterView;
		private float burnTime;

		public event Action<FighterView> BurnComplete;

		public bool HasBurned { get; private set; }

		public bool HasLootView { get; private set; }

		public void SetFighterView(FighterView fighterView)
		{
			this.fighterView = fighterView;
			burnTime = 0f;
			HasBurned = false;
		}

		/// <summary>
		/// Marks the trigger as holding a loot card, so AnimateLoot hands it no other.
		/// </summary>
		public void SetLootView()
		{
			HasLootView = true;
		}

		private void Update()
		{
			if (fighterView == null || HasBurned)
			{
				return;
			}

			burnTime += Time.deltaTime;
			if (burnTime >= burnDuration)
			{
				HasBurned = true;
				fighterView.Hide();
				if (BurnComplete != null)
				{
					BurnComplete(fighterView);
				}
			}
		}

		public void ResetForFightEffectPool()
		{
			fighterView = null;
			HasBurned = false;
			HasLootView = false;
			BurnComplete = null;
		}
	}
}
