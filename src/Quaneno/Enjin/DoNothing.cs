/*
 * Cancellable tactic that keeps the fighter standing on every call.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class DoNothing : Tactic
	{
		public DoNothing()
            : base(string.Empty, string.Empty, 0, false, false, 0)
		{
			Cancellable = true;
		}
		
		public override string GetMove()
		{
			return "stand";
		}
	}
}
