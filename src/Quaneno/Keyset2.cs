/*
 * A second keyboard layout on the numeric keypad and right-hand letter keys, returning PascalCase
 * move names instead of Keyset1's snake_case names. As in Keyset1, every key is tested and the
 * last match in this order wins.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class Keyset2: Tactic
	{
		public Keyset2(): base(string.Empty, string.Empty, 0, false, false, 0)
		{
		}

		public override string GetMove ()
		{
			// Returned when none of the listed keys is held.
			string move = "Stand";

			if (Input.GetKey (KeyCode.Keypad6)) {
				move = "MoveForward";
			}
			if (Input.GetKey (KeyCode.Keypad4)) {
				move = "MoveBack";
			}
			// For example, Keypad6 with Keypad2 gives "Crouch", and U overrides every other key in
			// the list.
			if (Input.GetKey (KeyCode.Keypad2)) {
				move = "Crouch";
			}
			if (Input.GetKey (KeyCode.P)) {
				move = "Teleport";
			}
			if (Input.GetKey (KeyCode.O)) {
				move = "RollForward";
			}
			if (Input.GetKey (KeyCode.I)) {
				move = "RollBack";
			}
			if (Input.GetKey (KeyCode.N)) {
				move = "CrouchLightKick";
			}
			if (Input.GetKey (KeyCode.M)) {
				move = "CrouchMediumKick";
			}
			if (Input.GetKey (KeyCode.Comma)) {
				move = "CrouchHeavyKick";
			}
			if (Input.GetKey (KeyCode.Period)) {
				move = "SweepKick";
			}
			if (Input.GetKey (KeyCode.H)) {
				move = "StandLightPunch";
			}
			if (Input.GetKey (KeyCode.J)) {
				move = "StandMediumPunch";
			}
			if (Input.GetKey (KeyCode.K)) {
				move = "StandHeavyPunch";
			}
			if (Input.GetKey (KeyCode.L)) {
				move = "Haymaker";
			}
			if (Input.GetKey (KeyCode.Y)) {
				move = "Block";
			}
			if (Input.GetKey (KeyCode.U)) {
				move = "CrouchBlock";
			}

			return move;
		}
	}
}
