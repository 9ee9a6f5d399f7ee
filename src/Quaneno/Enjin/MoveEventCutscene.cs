/*
 * Move event that names a cutscene by its id.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventCutscene : MoveEvent
	{
		public string cutsceneId;
	}
}
