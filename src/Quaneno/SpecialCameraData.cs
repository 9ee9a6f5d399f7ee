/*
 * Immutable payload telling the special camera which side triggered it and which tactic to expect.
 */
namespace Pellabex.Quaneno
{
	public class SpecialCameraData
	{
		public bool IsUserSource { get; private set; }
		public string TacticId { get; private set; }

		public SpecialCameraData(bool isUserSource, string tacticId)
		{
			IsUserSource = isUserSource;
			TacticId = tacticId;
		}
	}
}
