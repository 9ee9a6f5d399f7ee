/*
 * Each frame, once Initialize supplies a fighter, sets both bar images' fill to current health
 * over initial health, so 30 of 120 gives 0.25.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;
	using UnityEngine.UI;

	public class EnergyBar : MonoBehaviour
	{
		public Image hitBar;
		public Image fillBar;

		private Pellabex.Quaneno.Enjin.Fighter fighter;

		public void Initialize(Pellabex.Quaneno.Enjin.Fighter fighter)
		{
			this.fighter = fighter;
		}

		private void Update()
		{
			if (fighter != null)
			{
				hitBar.fillAmount = (float)fighter.HealthPoints / (float)fighter.InitialHealthPoints;
				fillBar.fillAmount = (float)fighter.HealthPoints / (float)fighter.InitialHealthPoints;
			}
		}
	}
}
