/*
 * Move event that carries a sound event name.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventSound : MoveEvent
	{
		public string eventName;
	}
}
