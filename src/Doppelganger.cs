/*
 * Builds a second fighter that copies the owner's body, class, team and health, takes the owner's
 * tactic damage multiplier and level, and runs a KeepOutOfRange tactic.
 */
using Pellabex.Quaneno.Enjin;

public class Doppelganger : Fighter
{
	public Fighter Owner;

    public Doppelganger(Fight fight, Fighter owner) 
        : base(owner.User.Fighter, owner.Position, new Point3D(90, 180, 90), false, owner.Class, owner.Team, fight, owner.InitialHealthPoints)
	{
        this.Owner = owner;
		this.Opponent = owner.Opponent;
		// Reflects the owner through the opponent: owner at x 0 and opponent at x 100 give 2*100-0
		// = 200.
		TranslateTo(2.0f * Opponent.Position - owner.Position);

		DamageMultiplier = owner.GetTacticParameters("doppelganger").DamageMultiplier;

		Level = owner.GetLevelForTactic("doppelganger");
		IsDoppelganger = true;

		// enable keep out of range
        KeepOutOfRange turn = new KeepOutOfRange();
		turn.Initialize(this, fight);
        this.InitializeTacticRunner(turn, fight);

        ResetForRound();
	}
}
