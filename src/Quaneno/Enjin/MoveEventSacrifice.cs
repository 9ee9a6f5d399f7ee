/*
 * Move event defined by its timing alone, with no extra fields.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventSacrifice : MoveEvent
	{
	}
}
