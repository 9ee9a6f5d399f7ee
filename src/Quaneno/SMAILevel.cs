namespace Pellabex.Quaneno
{
    /// <summary>
    /// A training AI level: the tactic level it fights at and how it paces tactics and blocks.
    /// </summary>
    public class SMAILevel : IStaticModel
    {
        protected string id;
        protected int level;
        protected int aiLevel;
        protected int tacticDelay;
        protected bool block;
        protected int minBlockFrames;
        protected float blockChance;
        protected int projectileBlockDistance;
        protected int threatBlockDistance;
        protected int reactionTime;

        public string Id => id;
        public int Level => level;
        public int AiLevel => aiLevel;
        public int TacticDelay => tacticDelay;
        public bool Block => block;
        public int MinBlockFrames => minBlockFrames;
        public float BlockChance => blockChance;
        public int ProjectileBlockDistance => projectileBlockDistance;
        public int ThreatBlockDistance => threatBlockDistance;
        public int ReactionTime => reactionTime;
    }
}
