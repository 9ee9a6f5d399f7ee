/*
 * Holds one static Move as a one-shot handoff: setting Move flags it as newly selected, and
 * MoveSelected returns it once, then null until Move is set again.
 */
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno
{
    public class MovePreviewConfig
    {
        private static Move move;
        private static bool moveSelected;

        public MovePreviewConfig()
        {
        }

        public static Move MoveSelected
        {
            get
            {
                if (moveSelected)
                {
                    moveSelected = false; 

                    return move;
                }

                return null;
            }
        }

        /// <summary>
        /// Reading Move does not clear the flag.
        /// </summary>
        public static Move Move
        {
            get
            {
                return move;
            }

            set
            {
                moveSelected = true;
                move = value;
            }
        }

    }
}
