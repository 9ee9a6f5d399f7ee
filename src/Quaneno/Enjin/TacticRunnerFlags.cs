/*
 * Flag names; SetFlag and SmashProjectile use the same literals.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class TacticRunnerFlags
	{
		public static string Catch = "catch";
		public static string Reflect = "reflect";
		public static string Electrify = "electrify";
	}
}
