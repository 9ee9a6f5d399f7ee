/*
 * A bot that follows its fighter and calls Energize(100) every 128 updates. While inactive it
 * keeps counting down but holds the grant until it is active again.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class EnergyBot : Bot
	{
		public EnergyBot(Fighter fighter, int duration, Point2D speed)
			: base(fighter, duration, "EnergyBot", speed)
		{
			interval = 128;
			energyIncrement = 100;
			counter = interval;
		}

		public override void UpdateAll(Fight fight, bool inactive)
		{
			if (!enabled)
			{
				return;
			}

            base.UpdateAll(fight, inactive);

            counter--;
			if (counter <= 0 && !inactive)
			{
				counter = interval;
                fighter.Energize(energyIncrement);
            }
		}

		private int interval;
		private int energyIncrement;
		private int counter;
	}
}
