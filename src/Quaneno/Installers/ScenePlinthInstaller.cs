/*
 * Holds an inspector-set plinth rank icon, yet its binding step registers nothing.
 */
using Pellabex.Quaneno.Interactables;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno.Installers
{
    public class ScenePlinthInstaller : MonoInstaller
    {
        [SerializeField]
        private PlinthRankIcon plinthRankIcon;

        public override void InstallBindings()
        {
        }
    }
}
