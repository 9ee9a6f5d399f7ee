/*
 * Maps held keyboard keys to move names, read through Unity's Input.GetKey on each GetMove call,
 * so a held key repeats its move on every call. Every key is tested in order and each match
 * overwrites the previous one, so the last matching key in this list wins.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class Keyset1: Tactic
	{
		public Keyset1(): base(string.Empty, string.Empty, 0, false, false, 0)
		{
		}

		public override string GetMove ()
		{
			// Returned when none of the listed keys is held.
			string move = "stand";

			if (Input.GetKey (KeyCode.RightArrow)) {
				move = "move_forward";
			}
			// For example, holding RightArrow and LeftArrow gives "move_back", and RightArrow with
			// A gives "stand_light_punch". Alpha3 overrides every other key.
			if (Input.GetKey (KeyCode.LeftArrow)) {
				move = "move_back";
			}
			if (Input.GetKey (KeyCode.DownArrow)) {
				move = "crouch";
			}
			if (Input.GetKey (KeyCode.T)) {
				move = "teleport";
			}
			if (Input.GetKey (KeyCode.R)) {
				move = "roll_forward";
			}
			if (Input.GetKey (KeyCode.E)) {
				move = "roll_back";
			}
			if (Input.GetKey (KeyCode.Z)) {
				move = "crouch_light_kick";
			}
			if (Input.GetKey (KeyCode.X)) {
				move = "crouchMediumKick";
			}
			if (Input.GetKey (KeyCode.C)) {
				move = "crouch_heavy_kick";
			}
			if (Input.GetKey (KeyCode.V)) {
				move = "sweep_kick";
			}
			if (Input.GetKey (KeyCode.A)) {
				move = "stand_light_punch";
			}
			if (Input.GetKey (KeyCode.S)) {
				move = "stand_medium_punch";
			}
			if (Input.GetKey (KeyCode.D)) {
				move = "stand_heavy_punch";
			}
			if (Input.GetKey (KeyCode.F)) {
				move = "haymaker";
			}
			if (Input.GetKey (KeyCode.Q)) {
				move = "block";
			}
			if (Input.GetKey (KeyCode.W)) {
				move = "crouch_block";
			}
			if (Input.GetKey (KeyCode.LeftShift)) {
				move = "fire";
			}
			if (Input.GetKey (KeyCode.LeftControl)) {
				move = "grenade";
			}
			if (Input.GetKey (KeyCode.LeftAlt)) {
				move = "grab";
			}
			if (Input.GetKey (KeyCode.Tab)) {
				move = "tornado";
			}
			if (Input.GetKey (KeyCode.Escape)) {
				move = "lighting_kick";
			}
			if (Input.GetKey (KeyCode.Alpha1)) {
				move = "laser";
			}
			if (Input.GetKey (KeyCode.Alpha2)) {
				move = "stomp";
			}
			if (Input.GetKey (KeyCode.Alpha3)) {
				move = "break_kick";
			}

			return move;
		}
	}
}
