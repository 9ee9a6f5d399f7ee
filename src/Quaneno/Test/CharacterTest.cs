/*
 * Debug harness that draws an IMGUI button per animation name; clicking one calls PlayAnimation
 * with that name on two fighter views at once. The second argument is 0.3 for every button except
 * BreakKick, which uses 0.1. Buttons sit on a grid of 200 by 50 pixel cells, mostly in the left
 * column, with related variants placed in the next column of the same row.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Test
{
    public class CharacterTest : MonoBehaviour
    {
        /// <summary>
        /// Both views need to be assigned, since every button calls them without a null check.
        /// </summary>
        public FighterView fighterView1;
        public FighterView fighterView2;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// OnGUI may run several times per frame, but GUI.Button returns true only for the click
        /// event, so each click plays the animation once.
        /// </summary>
        private void OnGUI()
        {
            if(GUI.Button(new Rect(0,0,200,50), "Stand"))
            {
                // Both fighters receive identical calls so their playback can be compared side by
                // side.
                fighterView1.PlayAnimation("Stand", 0.3f);
                fighterView2.PlayAnimation("Stand", 0.3f);
            }

            // Placed at x 200, beside Stand in the first row.
            if(GUI.Button(new Rect(200,0,200,50), "StandAir"))
            {
                fighterView1.PlayAnimation("StandAir", 0.3f);
                fighterView2.PlayAnimation("StandAir", 0.3f);
            }

            // Third cell of the first row, at x 400.
            if(GUI.Button(new Rect(400,0,200,50), "StunnedAir"))
            {
                fighterView1.PlayAnimation("StunnedAir", 0.3f);
                fighterView2.PlayAnimation("StunnedAir", 0.3f);
            }

            // Second row, y 50.
            if(GUI.Button(new Rect(0,50,200,50), "Block"))
            {
                fighterView1.PlayAnimation("Block", 0.3f);
                fighterView2.PlayAnimation("Block", 0.3f);
            }

            if(GUI.Button(new Rect(0,100,200,50), "Death"))
            {
                fighterView1.PlayAnimation("Death", 0.3f);
                fighterView2.PlayAnimation("Death", 0.3f);
            }

            // Beside Death in the row at y 100.
            if(GUI.Button(new Rect(200,100,200,50), "DeathAir"))
            {
                fighterView1.PlayAnimation("DeathAir", 0.3f);
                fighterView2.PlayAnimation("DeathAir", 0.3f);
            }

            if(GUI.Button(new Rect(0,150,200,50), "BreakKick"))
            {
                // BreakKick alone passes 0.1 instead of 0.3.
                fighterView1.PlayAnimation("BreakKick", 0.1f);
                fighterView2.PlayAnimation("BreakKick", 0.1f);
            }

            if(GUI.Button(new Rect(0,200,200,50), "StandBreakKick"))
            {
                fighterView1.PlayAnimation("StandBreakKick", 0.3f);
                fighterView2.PlayAnimation("StandBreakKick", 0.3f);
            }

            if(GUI.Button(new Rect(0,250,200,50), "FireIntro"))
            {
                fighterView1.PlayAnimation("FireIntro", 0.3f);
                fighterView2.PlayAnimation("FireIntro", 0.3f);
            }

            if(GUI.Button(new Rect(0,300,200,50), "Fire"))
            {
                fighterView1.PlayAnimation("Fire", 0.3f);
                fighterView2.PlayAnimation("Fire", 0.3f);
            }

            if(GUI.Button(new Rect(0,350,200,50), "Grab"))
            {
                fighterView1.PlayAnimation("Grab", 0.3f);
                fighterView2.PlayAnimation("Grab", 0.3f);
            }

            if(GUI.Button(new Rect(0,400,200,50), "GrabPassive"))
            {
                fighterView1.PlayAnimation("GrabPassive", 0.3f);
                fighterView2.PlayAnimation("GrabPassive", 0.3f);
            }

            if(GUI.Button(new Rect(0,450,200,50), "GrabStart"))
            {
                fighterView1.PlayAnimation("GrabStart", 0.3f);
                fighterView2.PlayAnimation("GrabStart", 0.3f);
            }

            if(GUI.Button(new Rect(0,500,200,50), "Jump"))
            {
                fighterView1.PlayAnimation("Jump", 0.3f);
                fighterView2.PlayAnimation("Jump", 0.3f);
            }

            // Beside Jump in the row at y 500.
            if(GUI.Button(new Rect(200,500,200,50), "Landing"))
            {
                fighterView1.PlayAnimation("Landing", 0.3f);
                fighterView2.PlayAnimation("Landing", 0.3f);
            }

            if(GUI.Button(new Rect(0,550,200,50), "LightingKick"))
            {
                fighterView1.PlayAnimation("LightingKick", 0.3f);
                fighterView2.PlayAnimation("LightingKick", 0.3f);
            }

            if(GUI.Button(new Rect(0,600,200,50), "SweepKick"))
            {
                fighterView1.PlayAnimation("SweepKick", 0.3f);
                fighterView2.PlayAnimation("SweepKick", 0.3f);
            }

            if(GUI.Button(new Rect(0,650,200,50), "Tornado"))
            {
                fighterView1.PlayAnimation("Tornado", 0.3f);
                fighterView2.PlayAnimation("Tornado", 0.3f);
            }

            // Beside Tornado in the row at y 650.
            if(GUI.Button(new Rect(200,650,200,50), "TornadoHit"))
            {
                fighterView1.PlayAnimation("TornadoHit", 0.3f);
                fighterView2.PlayAnimation("TornadoHit", 0.3f);
            }

            if(GUI.Button(new Rect(0,700,200,50), "Wakeup"))
            {
                fighterView1.PlayAnimation("Wakeup", 0.3f);
                fighterView2.PlayAnimation("Wakeup", 0.3f);
            }

            // Fixed at x 1134, so the right edge lands at pixel 1334 and the button is partly cut
            // off on narrower screens.
            if(GUI.Button(new Rect(1134,0,200,50), "MoveForward"))
            {
                fighterView1.PlayAnimation("MoveForward", 0.3f);
                fighterView2.PlayAnimation("MoveForward", 0.3f);
            }

            // Below MoveForward in the same right-hand column.
            if(GUI.Button(new Rect(1134,50,200,50), "MoveBack"))
            {
                fighterView1.PlayAnimation("MoveBack", 0.3f);
                fighterView2.PlayAnimation("MoveBack", 0.3f);
            }
        }
    }
}
