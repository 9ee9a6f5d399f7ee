/*
 * Move event with no data beyond its start time and duration.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventBlock : MoveEvent
	{
	}
}
