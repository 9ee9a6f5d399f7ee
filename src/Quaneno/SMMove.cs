/*
 * Defines a move by an animation string and an array of other SMMove entries that override it.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMMove : IStaticModel
    {
        protected string id;
        protected SMMove[] overriddenBy;
        protected string animation;

        public string Id => id;
        public SMMove[] OverriddenBy => overriddenBy;
        public string Animation => animation;
    }
}
