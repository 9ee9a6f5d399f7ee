namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Something a move does from its startTime frame, for duration frames.
	/// </summary>
	public class MoveEvent
	{
		public int startTime;
		public int duration;

		private Move move;

		public MoveEvent()
		{
		}

		public void Init(Move owner)
		{
			move = owner;
		}

		public Move GetMove()
		{
			return move;
		}
	}
}
