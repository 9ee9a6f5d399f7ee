/*
 * Keeps one static list of active tweens for UpdateAll to tick. A tween whose Tick returns true is
 * finished and removed, and its Next tween, if any, is queued.
 */
using System.Collections.Generic;

namespace Pellabex.Utils
{
    public class TweenSystem
    {
        private static List<Tween> tweens;

        static TweenSystem()
        {
            tweens = new List<Tween>();
        }

        public static void AddTween(Tween tween)
        {
            tweens.Add(tween);
        }

        public static void RemoveTween(Tween tween)
        {
            tweens.Remove(tween);
        }

        public static void UpdateAll()
        {
            // Walking backwards lets RemoveAt(i) run without skipping items, and a chained tween
            // appended at the end is first ticked on the next call.
            for (int i = tweens.Count-1; i >= 0; i--)
            {
                var tween = tweens[i];
                if (tween.Tick())
                {
                    tween.Finished();
                    tweens.RemoveAt(i);
                    if (tween.Next() != null)
                    {
                        AddTween(tween.Next());
                    }
                }
            }
        }

        public static void RemoveAll()
        {
            // Drops every tween without calling Finished.
            tweens.Clear();
        }
    }
}
