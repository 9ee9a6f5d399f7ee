/*
 * Pairs an emote's id with a slot index, which defaults to -1.
 */
namespace Pellabex.Quaneno
{
	public class FighterEmote
	{
		public string id;
		public int index;

		public FighterEmote(SMEmote smEmote, int index = -1)
		{
			id = smEmote.Id;
			this.index = index;
		}
	}
}
