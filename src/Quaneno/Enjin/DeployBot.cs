/*
 * Requests a bot of the set type and duration at the tactic's level and finishes in the same call,
 * so the tactic yields a single "deploy_bot" move.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class DeployBot : Tactic
	{
		private int duration;
		private string type;
		
		public DeployBot(string id, string label, int requiredEnergy, bool selectable, bool special, int specialCost, int duration, string type) :
			base(id, label, requiredEnergy, selectable, special, specialCost)
		{
			this.duration = duration;
			this.type = type;
		}
		
		public override string GetMove()
		{
			fight.RequestBotDeployment(fighter, type, duration, Level);
			Finish(true);

			return "deploy_bot";
		}
	}
}
