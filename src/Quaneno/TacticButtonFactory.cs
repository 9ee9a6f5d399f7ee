/*
 * Creates tactic button objects from a prefab, given either as a path or as a loaded GameObject.
 */
using Zenject;
using Pellabex.Assets;
using Pellabex.Quaneno;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class TacticButtonFactory : GameObjectFactory
    {
        public TacticButtonFactory(string prefabPath) : base(prefabPath) { }

        public TacticButtonFactory(UnityEngine.GameObject prefab) : base (prefab) { }
    }
}
