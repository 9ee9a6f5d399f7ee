using UnityEngine;
using Zenject;

namespace Pellabex.UI
{
	/// <summary>
	/// Base of every screen view. Once injected it registers with the ViewLauncher, which gives it
	/// its controller. After Start, showing and hiding the view raise ViewActivated and
	/// ViewDeactivated, so the controller follows the view; the view's own Activate and Deactivate
	/// run on every show and hide.
	/// </summary>
	public abstract class ViewBase : MonoBehaviour, IView
	{
		public event ViewActivatedEventHandler ViewActivated;
		public event ViewDeactivatedEventHandler ViewDeactivated;
		public event ViewDestroyedEventHandler ViewDestroyed;
		public event ViewStartedEventHandler ViewStarted;

		[Inject]
		private ViewLauncher viewLauncher;

		private bool started;

		public abstract ViewType ViewType { get; }

		public virtual void Initialise()
		{
		}

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		/// <summary>
		/// Called by the MenuViewManager once this panel is in place.
		/// </summary>
		public virtual void MenuTweenComplete()
		{
		}

		[PostInject]
		private void RegisterWithLauncher()
		{
			viewLauncher.RegisterView(this);
		}

		protected virtual void Start()
		{
			started = true;

			if (ViewStarted != null)
			{
				ViewStarted(this);
			}

			if (viewLauncher != null)
			{
				viewLauncher.OnViewStarted(this);
			}
		}

		protected virtual void OnEnable()
		{
			Activate();

			// The first enable comes while the view is being built; its controller is activated by
			// the launcher instead.
			if (started && ViewActivated != null)
			{
				ViewActivated(this);
			}
		}

		protected virtual void OnDisable()
		{
			Deactivate();

			if (started && ViewDeactivated != null)
			{
				ViewDeactivated(this);
			}
		}

		protected virtual void OnDestroy()
		{
			if (ViewDestroyed != null)
			{
				ViewDestroyed(this);
			}
		}
	}
}
