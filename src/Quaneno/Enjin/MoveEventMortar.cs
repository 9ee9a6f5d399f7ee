namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventMortar : MoveEventFire
	{
		/// <summary>
		/// Frames between shots of a mortar bot, and before its first shot.
		/// </summary>
		public int interval;
		public int firstShotInterval;
	}
}
