namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventGrab : MoveEvent
	{
		public float distance;
		/// <summary>
		/// The move forced on the grabbed opponent.
		/// </summary>
		public string reaction;
	}
}
