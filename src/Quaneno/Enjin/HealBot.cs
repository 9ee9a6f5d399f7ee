/*
 * A bot that follows its fighter and heals it every interval updates. The interval is 60, scaled
 * by EquipmentBotMultiplier unless that multiplier is about 1.
 */
using Pellabex.Utils;

namespace Pellabex.Quaneno.Enjin
{
	public class HealBot : Bot
	{
		public HealBot(Fighter fighter, int duration, Point2D speed)
			: base(fighter, duration, "HealBot", speed)
		{
            // The counter is set before the interval is scaled, so the first heal always comes
            // after 60 updates.
            this.counter = this.interval;
            if (!MathUtils.Approximately(fighter.EquipmentBotMultiplier, 1.0f))
            {
                this.interval = (int)(this.interval * fighter.EquipmentBotMultiplier);
            }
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
				this.counter = this.interval;
                fighter.Heal();
			}
		}

        private int counter;
        private int interval = 60;
    }
}
