namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A move of the fight model: its id and one MoveLevel per tactic level.
	/// </summary>
	public class Move
	{
		public string id;
		public MoveLevel[] levels;
		public bool layerSwap;

		public Move()
		{
		}

		/// <summary>
		/// Callers pass both 0-based and 1-based levels, so the index is clamped to the levels
		/// there are.
		/// </summary>
		public MoveLevel GetLevel(int level)
		{
			if (level >= levels.Length)
			{
				level = levels.Length - 1;
			}
			if (level < 0)
			{
				level = 0;
			}
			return levels[level];
		}

		public int GetLevelCount()
		{
			return levels.Length;
		}
	}
}
