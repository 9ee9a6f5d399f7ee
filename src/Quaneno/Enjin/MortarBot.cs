/*
 * A bot that moves toward z 200 or -200, depending on the team, under gravity, and fires mortar
 * shots using the first event of the "mortar" move at its level. A pre-fire countdown runs
 * alongside the fire countdown.
 */
using Pellabex.Utils;

namespace Pellabex.Quaneno.Enjin
{
	public class MortarBot : Bot
	{
        public MortarBot(Fighter fighter, int duration, int level, Point2D speed)
			: base(fighter, duration, "MortarBot", speed)
		{
			Move move = TacticManager.GetMove("mortar");
            this.ev = move.GetLevel(level).Events[0] as MoveEventMortar;
			interval = ev.interval;
			counter = ev.firstShotInterval;
		    // The first pre-fire point is set 37 updates before the first shot. After that, both
		    // countdowns reset to the same interval.
		    this.preFireCounter = ev.firstShotInterval - 37;

            SetTargetPosition(0.0f, fighter.Team.teamIndex == 0 ? 200 : -200);

		    if (!MathUtils.Approximately(fighter.EquipmentBotMultiplier, 1.0f))
		    {
		        this.interval = (int) (this.interval*fighter.EquipmentBotMultiplier);
		    }
		}

		public delegate void FireMortarEventHandler(Bot source, MoveEventMortar ev);

		public event FireMortarEventHandler FireMortar;

        public delegate void PreFireMortarEventHandler(Bot source, MoveEventMortar ev);

        public event PreFireMortarEventHandler PreFireMortar;

		public override void UpdateAll(Fight fight, bool inactive)
		{
			if (!enabled)
			{
				return;
			}

            UpdatePositionWithGravity();
		    
            this.preFireCounter--;
            if (this.preFireCounter <= 0 && !inactive)
            {
                this.preFireCounter = this.interval;
                // PreFireMortar is raised only after a shot has actually been fired and while the
                // fight allows new tactics, so the first shot never gets a warning.
                if (fight.CanTriggerNewTactics() && this.firstShotFired)
                {
                    if (this.PreFireMortar != null)
                    {
                        this.PreFireMortar(this, this.ev);
                    }
                }
            }

			counter--;
			if (counter <= 0 && !inactive)
			{
				counter = interval;
				// The counter has already been reset, so a shot blocked here is skipped until the
				// next interval.
				if (!fight.CanTriggerNewTactics())
				{
					return;
				}
                firstShotFired = true;
				fighter.FireMortar(this, this.ev);
				if (FireMortar != null)
				{
					FireMortar(this, this.ev);
				}
			}
		}

		private int interval;
        private int counter;
        private MoveEventMortar ev;
        private int preFireCounter;
        private bool firstShotFired = false;
    }
}
