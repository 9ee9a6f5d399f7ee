/*
 * Draws a coloured marker that follows the cylinder volume of a fighter or impact, and moves it
 * once per fight tick. Initialize sets the colour, source and fight, records the current fight
 * time and places the marker once without starting destruction. Update then replays InternalUpdate
 * once for each tick between lastFightTime and fight.CurrentTime, or once per frame when there is
 * no fight. An impact with life at or below zero starts a two-update countdown in autoDestruct,
 * and the marker's object is destroyed when the countdown reaches zero.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class DebugFrame : MonoBehaviour
    {
        /// <summary>
        /// Only Enjin.Fighter and Enjin.Impact sources are positioned; any other object leaves the
        /// transform untouched.
        /// </summary>
        private object source;
        private Enjin.Fight fight;

        /// <summary>
        /// Last fight tick already applied to the marker; Update advances it one tick at a time
        /// until it matches the fight.
        /// </summary>
        private int lastFightTime;

        /// <summary>
        /// Remaining updates before destruction; 0 means no countdown is running.
        /// </summary>
        public int autoDestruct;

        public void Initialize(object source, Enjin.Fight fight, Color color)
        {
            GetComponentInChildren<Renderer>().material.color = color;
            this.source = source;
            this.fight = fight;
            if (fight != null)
            {
                lastFightTime = fight.CurrentTime;
            }
            // Passing false means a dead impact cannot start its countdown during initialisation,
            // only in later updates.
            InternalUpdate(false);
        }

        private void Update()
        {
            if (fight == null)
            {
                InternalUpdate(true);
            }
            else
            {
                // Replays every skipped tick, so a fight that advanced three ticks since the last
                // frame gives three updates and three countdown steps; if the fight time does not
                // advance, nothing changes.
                while (lastFightTime < fight.CurrentTime)
                {
                    InternalUpdate(true);
                    ++lastFightTime;
                }
            }
        }

        private void InternalUpdate(bool checkDestroy)
        {
            Enjin.Cylinder cylinder = null;
            if (source is Enjin.Fighter)
            {
                cylinder = (source as Enjin.Fighter).GetVolume();
            }
            else if (source is Enjin.Impact)
            {
                cylinder = (source as Enjin.Impact).GetVolume();
            }
            if (cylinder != null)
            {
                // For example, radius 25 and height 400 give a scale of (0.5, 2, 1).
                transform.localScale = new Vector3(cylinder.radius / 50, cylinder.height / 200, 1.0f);
                // The x position is taken from the cylinder's left edge, so origin.x 100 with
                // radius 25 gives x 0.75.
                transform.localPosition = new Vector3((cylinder.origin.x - cylinder.radius) / 100, (cylinder.origin.y) / 100, (cylinder.origin.z) / 100);
            }
            if (autoDestruct > 0)
            {
                --autoDestruct;
                if (autoDestruct == 0 && gameObject != null)
                {
                    Destroy(gameObject);
                }
            }

            // A countdown set here to 2 is decremented on the next update and reaches 0 on the one
            // after, when the object is destroyed.
            if (source is Enjin.Impact && (source as Enjin.Impact).life <= 0 && autoDestruct == 0 && checkDestroy)
            {
                autoDestruct = 2;
            }
        }
    }
}
