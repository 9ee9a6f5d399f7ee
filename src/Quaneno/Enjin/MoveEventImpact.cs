namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A hit: its area in the attacker's side view, its damage and what it does to both fighters.
	/// </summary>
	public class MoveEventImpact : MoveEvent
	{
		public Rectangle area;
		public int baseDamage;
		public int hitGain;
		public int blockGain;
		public int specialHitGain;
		public int specialBlockGain;
		/// <summary>
		/// Hit pause in frames; -1 takes the fight's default.
		/// </summary>
		public int pauseTime = -1;
		public int stunTime;
		public int hitAdvantage;
		public int blockAdvantage;
		public Point2D hitKnockback;
		public bool blockable = true;
		public bool parryable;
		public bool unbalancing;
		public bool resetTacticQueue;
		public bool reflectsProjectiles;
		public string hitSoundEvent = string.Empty;
		public string blockSoundEvent = string.Empty;
	}
}
