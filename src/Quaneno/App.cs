using System.Collections;
using Pellabex.Quaneno.Installers;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The start: does what the main scene did. It builds the scene's objects (view layers, the
	/// installers' context, the scene managers, the loading view), creates the LoginController,
	/// runs the bootstrap and answers its errors with a retry popup, opens the main menu on the
	/// first login and pumps the network tasks every frame.
	/// </summary>
	public class App : PersistentSingleton<App>
	{
		public static FightController fightController;

		public ViewType activeView;

		private DiContainer container;
		private PopupFactory popupFactory;
		private LoginController loginController;

		protected override void Awake()
		{
			base.Awake();
			if (Instance != this)
			{
				return;
			}

			BuildScene();

			// The controller subscribes to BootstrapManager.OnComplete in its constructor, so it
			// must exist before the bootstrap can complete.
			loginController = container.Instantiate<LoginController>();
			loginController.OnLoginComplete += LoginControllerOnLoginComplete;

			BootstrapManager.OnError += BootstrapManagerOnError;

			ViewUtils.ShowLoadingPanel();
		}

		/// <summary>
		/// Waits one frame so the loading view has subscribed to the bootstrap progress in its
		/// Start.
		/// </summary>
		private IEnumerator Start()
		{
			yield return null;
			BootstrapManager.Init();
		}

		private void Update()
		{
			// Socket callbacks reach the game only through this pump.
			Evtavan.TaskManager.ProcessPendingTasks();

			// The device's back key (Escape on Android) goes to the handlers registered for it.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Controller.BackButtonManager.ProcessBackButton();
			}
		}

		private void OnDestroy()
		{
			BootstrapManager.OnError -= BootstrapManagerOnError;
			if (loginController != null)
			{
				loginController.OnLoginComplete -= LoginControllerOnLoginComplete;
			}
		}

		/// <summary>
		/// The scene is not written: its objects are made here. Those with serialized references
		/// are blank placeholders, as a prefab the project doesn't hold would be.
		/// </summary>
		private void BuildScene()
		{
			var canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
			// The main layer shows one screen at a time (the menu, or a screen opened over it); the others stack.
			Layer("MainLayer", canvas.transform, typeof(ModalViewContainer));
			Layer("PopupLayer", canvas.transform, typeof(ViewContainer));
			Layer("TopLayer", canvas.transform, typeof(ViewContainer));
			Layer("TutorialLayer", canvas.transform, typeof(ViewContainer));
			new GameObject("TopCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
			new GameObject("UICamera", typeof(Camera)).tag = "UICamera";
			new GameObject("UIEffectsCamera", typeof(Camera)).tag = "UIEffectsCamera";
			new GameObject("MapCamera", typeof(Camera));

			new GameObject("TimeManager", typeof(TimeManager));
			new GameObject("IAPManager", typeof(IAP.IAPManager));
			SceneObject<ViewUtils>("ViewUtils", null);
			SceneObject<ConnectionPopUpView>("ConnectionPopUpView", canvas.transform);
			SceneObject<EventPanel>("EventPanel", canvas.transform);
			SceneObject<CameraController>("CameraController", null);
			// MainInstaller binds whatever ArenaManager.Instance holds when it runs.
			ArenaManager arenaManager = ArenaManager.Instance;

			// MainInstaller is the global installer: the objects that inject themselves through
			// GlobalCompositionHelper (NewRooster, NetworkGameController, VideoPanelIOSView) need its
			// bindings, and every scene's container sees them as its parent's.
			var global = new GameObject("GlobalCompositionRoot");
			global.SetActive(false);
			global.AddComponent<GlobalCompositionRoot>().Installers = new MonoInstaller[] { global.AddComponent<MainInstaller>() };
			global.SetActive(true);

			// The contexts are built inactive so their roots run the installers only once they are
			// in place; the scene's then injects the scene's behaviours.
			var context = new GameObject("SceneContext");
			context.SetActive(false);
			var root = context.AddComponent<SceneCompositionRoot>();
			root.Installers = new MonoInstaller[] { context.AddComponent<MainSceneInstaller>() };
			context.SetActive(true);

			container = root.Container;
			popupFactory = container.Resolve<PopupFactory>();
		}

		private static Transform Layer(string tag, Transform canvas, System.Type container)
		{
			var layer = new GameObject(tag, container);
			layer.tag = tag;
			layer.transform.SetParent(canvas, false);
			return layer.transform;
		}

		private static T SceneObject<T>(string name, Transform parent) where T : Component
		{
			var go = Instantiate(Resources.Load<GameObject>("Scenes/Main/" + name));
			go.name = name;
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			return go.GetComponent<T>();
		}

		/// <summary>
		/// Every bootstrap error gets a popup whose button retries the failed step; a Genuinity
		/// retry reloads the config, which runs the check again.
		/// </summary>
		private void BootstrapManagerOnError(BootstrapError error)
		{
			popupFactory.CreatePopup(new ErrorPopupView.Data(
				LocalisationManager.GetLocale("bootstrap_error_title"),
				LocalisationManager.GetLocale("bootstrap_error_" + error.ToString().ToLower()),
				LocalisationManager.GetLocale("option_retry"), () => BootstrapManager.Retry(error)));
		}

		public void ShowSendToBackgroundPopup()
		{
			// Application.Quit is the player's nearest to sending the app to the background.
			popupFactory.CreatePopup(new ErrorPopupView.Data(
				LocalisationManager.GetLocale("send_to_background_title"),
				LocalisationManager.GetLocale("send_to_background_content"),
				LocalisationManager.GetLocale("ok"), Application.Quit,
				LocalisationManager.GetLocale("option_cancel"), null));
		}

		/// <summary>
		/// Only the first login opens the menu; later ones (after a reconnect) keep the player
		/// where they are.
		/// </summary>
		private void LoginControllerOnLoginComplete()
		{
			loginController.OnLoginComplete -= LoginControllerOnLoginComplete;
			GlobalCompositionHelper.ProcessLoginComplete();
			container.Resolve<ChangeToMenuCommand>().Execute(null, null, ViewType.MainMenu);
		}
	}
}
