using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TMPro.Effects
{
    public class TMP_Effect_Manager : ScriptableObject
    {
		static TMP_Effect_Manager instance;
        [SerializeField]
        public List<TMP_Effect> effectComponents = new List<TMP_Effect>();
        readonly Stack<TMP_Effect> openRenderers = new Stack<TMP_Effect>();

		public static void StartEffect(GameObject source, string type, int startIndex)
        {
            TMP_Effect prototype = instance.effectComponents.FirstOrDefault(t => t.id == type);

            if(prototype == null) {
                Debug.LogError(string.Format("Unable to find effect type: {0}", type));
                return;
            }

            TMP_Effect target = null;
            Component[] targetComponents = source.GetComponents(prototype.GetType());
            if(targetComponents != null)
            {
				for(int i = 0; i < targetComponents.Length; ++i)
				{
					if((targetComponents[i] as TMP_Effect).id != type)
					{
						continue;
					}

					target = targetComponents[i] as TMP_Effect;
					break;
				}
            }

            if(target == null) {
                target = source.AddComponent(prototype.GetType()) as TMP_Effect;
                prototype.CopyValuesTo(target);
            }

            target.hideFlags = HideFlags.DontSave;
            target.StartRange(startIndex);
            instance.openRenderers.Push(target);

			#if UNITY_EDITOR
			FXApplier.SceneDirty();
			#endif
        }

        public static void EndEffect(string type, int endIndex)
        {
            if(instance.openRenderers == null || instance.openRenderers.Count == 0) {
                return;
            }

            TMP_Effect target = instance.openRenderers.Pop();
            target.EndRange(endIndex);

			#if UNITY_EDITOR
			FXApplier.SceneDirty();
			#endif
        }

        public static void RemoveAllFXFrom(GameObject target)
        {
			Component[] components = target.GetComponents(typeof(TMP_Effect));
			if(components != null)
			{
				for(int i = 0; i < components.Length; ++i)
				{
					Destroy(components[i]);
				}
			}
        }

        #region Utility
		public static TMP_Effect_Manager LoadDefaultSettings()
		{
			if(instance == null)
			{
				var loaded = Resources.Load("TMPro/TMP Effects Manager") as TMP_Effect_Manager;

				if(loaded != null) {
					instance = loaded;
				}
			}
			return instance;
		}
        #endregion
    }
}
