// Stand-in for Zenject's installers and composition roots: a root runs its installers into its container on Awake
// and injects the MonoBehaviours it covers (the global root its own hierarchy, a scene root the live scene).
using System.Linq;
using UnityEngine;

namespace Zenject
{
	public abstract class MonoInstaller : MonoBehaviour
	{
		protected DiContainer Container { get; private set; }

		public abstract void InstallBindings();

		internal void Install(DiContainer container)
		{
			Container = container;
			InstallBindings();
		}
	}

	public abstract class CompositionRoot : MonoBehaviour
	{
		public MonoInstaller[] Installers = new MonoInstaller[0];

		public DiContainer Container { get; private set; }

		protected void InstallAndInject(DiContainer container, MonoBehaviour[] targets)
		{
			Container = container;
			foreach (var installer in Installers)
			{
				installer.Install(container);
			}
			foreach (var target in targets)
			{
				if (!(target is MonoInstaller) && !(target is CompositionRoot))
				{
					container.Inject(target);
				}
			}
		}
	}

	// The process-wide root (its container is the parent of every scene's); made on first use if the start made none.
	public sealed class GlobalCompositionRoot : CompositionRoot
	{
		private static GlobalCompositionRoot instance;

		public static GlobalCompositionRoot Instance
		{
			get
			{
				if (instance == null)
				{
					new GameObject("GlobalCompositionRoot").AddComponent<GlobalCompositionRoot>();
				}
				return instance;
			}
		}

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			InstallAndInject(new DiContainer(), GetComponentsInChildren<MonoBehaviour>(true));
		}
	}

	public sealed class SceneCompositionRoot : CompositionRoot
	{
		void Awake()
		{
			var global = GlobalCompositionRoot.Instance;
			var sceneBehaviours = FindObjectsOfType<MonoBehaviour>().Where(b => b.transform.root != global.transform).ToArray();
			InstallAndInject(new DiContainer(global.Container), sceneBehaviours);
		}
	}
}
