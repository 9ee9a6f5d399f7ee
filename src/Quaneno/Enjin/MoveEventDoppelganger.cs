/*
 * Move event with only the base timing fields, startTime and duration.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventDoppelganger : MoveEvent
	{
	}
}
