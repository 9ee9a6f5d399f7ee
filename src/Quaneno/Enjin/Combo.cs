/*
 * Tracks progress through a fixed tactic sequence: a match advances, a mismatch resets. For A,B,C,
 * checking A then B returns true, C being the final tactic. The next Check starts again from 0.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class Combo
	{
		private string[] Tactics;

		private int index;

		public Combo(string[] tactics)
		{
			Tactics = tactics;
		}

		private bool Active
		{
			get
			{
				return index == Tactics.Length - 1;
			}
		}

		public void Reset()
		{
			index = 0;
		}

		public bool Check(string tactic)
		{
			if (Active)
			{
				index = 0;
			}

			if (Tactics[index] == tactic)
			{
				// check next tactic
				index++;
			}
			else
			{
				// mismatch, reset
				index = 0;
			}
			return Active;
		}

		public string GetFinalTactic()
		{
			return Tactics[Tactics.Length-1];
		}
	}
}
