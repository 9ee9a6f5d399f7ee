/*
 * Serializable payload naming a loot id plus tactic, equipment and dye ids, all as strings.
 */
namespace Pellabex.Quaneno.Net
{
	[System.Serializable]
	public class GetMapNodeLootMessage
	{
		public string lootId;
		public string tacticId;
		public string equipmentId;
		public string dyeId;
	}
}
