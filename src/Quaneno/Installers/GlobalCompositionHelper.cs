/*
 * Gives code outside Zenject's automatic injection access to the global container: Inject fills an
 * object's injectable members from GlobalCompositionRoot's container. ProcessLoginComplete
 * registers the User and static model dictionaries as instances, guarded by a static flag so it
 * binds once per process. Each binding holds the object present at the time of the call.
 * Global.User and the static models therefore need loading first, and later replacements of them
 * are not seen by the container.
 */
namespace Pellabex.Quaneno.Installers
{
    using System.Collections.Generic;
    using Pellabex.Quaneno;
    using Zenject;

    public static class GlobalCompositionHelper
    {
        private static bool loginCompleteProcessed;

        private static DiContainer Container
        {
            get { return GlobalCompositionRoot.Instance.Container; }
        }

        public static void Inject(object injectable)
        {
            GlobalCompositionRoot.Instance.Container.Inject(injectable);
        }

        public static void ProcessLoginComplete()
        {
            if (loginCompleteProcessed)
            {
                return;
            }

            // The flag is set before binding, so any later call returns at once instead of adding
            // duplicate bindings.
            loginCompleteProcessed = true;
            
            Container.Bind<User>().ToInstance(Global.User);
            Container.Bind<Dictionary<string, SMTactic>>().ToInstance(StaticModelManager.GetStaticModel<SMTactic>());
            Container.Bind<Dictionary<string, SMTacticParameters>>().ToInstance(StaticModelManager.GetStaticModel<SMTacticParameters>());
            Container.Bind<Dictionary<string, SMTacticRarity>>().ToInstance(StaticModelManager.GetStaticModel<SMTacticRarity>());
            Container.Bind<Dictionary<string, SMReward>>().ToInstance(StaticModelManager.GetStaticModel<SMReward>());
            Container.Bind<Dictionary<string, SMDye>>().ToInstance(StaticModelManager.GetStaticModel<SMDye>());
            Container.Bind<Dictionary<string, SMEmote>>().ToInstance(StaticModelManager.GetStaticModel<SMEmote>());
            Container.Bind<Dictionary<string, SMEquipment>>().ToInstance(StaticModelManager.GetStaticModel<SMEquipment>());
            Container.Bind<Dictionary<string, SMRank>>().ToInstance(StaticModelManager.GetStaticModel<SMRank>());
        }
    }
}
