namespace Pellabex.Quaneno
{
    /// <summary>
    /// A fighter level (id "level_N"): the XP it starts at, and the health and block capacity it gives.
    /// </summary>
    public class SMLevel : IStaticModel
    {
        protected string id;
        protected int level;
        protected int xp;
        protected int health;
        protected int blockCapacity;

        public string Id => id;
        public int Level => level;
        public int Xp => xp;
        public int Health => health;
        public int BlockCapacity => blockCapacity;
    }
}
