namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventGrenade : MoveEventFire
	{
		/// <summary>
		/// Frames the grenade lies armed on the floor before it goes off.
		/// </summary>
		public int fuseTime;
	}
}
