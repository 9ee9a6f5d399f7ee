/*
 * Adds a countdown to Tactic: time starts at TotalTime, each Update lowers it by one, and Expired
 * is true once it is zero or below. Initialize and SetLevel both restore the full time, and
 * ForceExpiration sets it to zero so Expired is true at once.
 */
namespace Pellabex.Quaneno.Enjin
{
    public class TimedTactic : Tactic
    {
        protected int time;
        private int totalTime;

        public TimedTactic(string id, string label, int requiredEnergy, int time, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, selectable, special, specialCost)
        {
            TotalTime = time;
            this.time = time;
        }

        public virtual int GetTime()
        {
            return this.time;
        }
        
        public int GetTotalTime()
        {
            return TotalTime;
        }

        protected int TotalTime { get => totalTime; set => totalTime = value; }

        /// <summary>
        /// Scales the stored duration, truncating toward zero, and restarts the countdown: 300 at
        /// 0.75 becomes 225.
        /// </summary>
        public void ApplyDurationMultiplier(float multiplier)
        {
            TotalTime = (int) (TotalTime * multiplier);
            this.time = TotalTime;
        }

        public virtual void Update()
        {
            --this.time;
        }

        public virtual bool Expired()
        {
            return this.time <= 0;
        }

        public override void Initialize(Fighter fighter, Fight fight)
        {
            base.Initialize(fighter, fight);
            this.time = TotalTime;
        }

        public override void SetLevel(int level)
        {
            base.SetLevel(level);
            this.time = TotalTime;
        }

        public void ForceExpiration()
        {
            this.time = 0;
        }
    }
}
