/*
 * Move event with no fields of its own besides timing.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventReleaseEquipment : MoveEvent
	{
	}
}
