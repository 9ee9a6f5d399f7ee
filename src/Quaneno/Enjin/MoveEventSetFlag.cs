/*
 * Move event holding a flag name and a time value.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventSetFlag : MoveEvent
	{
		public string flagName;
		public int time;
	}
}
