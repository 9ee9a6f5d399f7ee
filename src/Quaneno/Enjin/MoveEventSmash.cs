namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// An impact that throws a caught projectile back.
	/// </summary>
	public class MoveEventSmash : MoveEventImpact
	{
	}
}
