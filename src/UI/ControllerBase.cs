/*
 * Generic base for a controller paired with one view. SetView stores the view cast to TView,
 * subscribes to its activated, deactivated and destroyed events, and then calls Initialise.
 * InternalActivate and InternalDeactivate wrap the abstract Activate and Deactivate with the
 * isActivated flag, so repeated calls are ignored unless force is true. When the view is
 * destroyed, the handlers are removed, the injected ViewLauncher drops the view and controller,
 * and Destroyed runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.UI
{
    public abstract class ControllerBase<TView> : IController where TView : class, IView
    {
        #region Private variables

        [Inject] private ViewLauncher viewLauncher;
        protected TView view;
        protected bool isActivated;

        #endregion

        public abstract void Activate(object passthroughData, bool force);
        public abstract void Deactivate(bool force);

        public void InternalActivate(object passthroughData, bool force)
        {
            if (isActivated && !force)
            {
                return;
            }

            // The flag is set before Activate runs, so anything called from inside Activate
            // already sees the controller as active.
            isActivated = true;
            Activate(passthroughData, force);
        }

        public void InternalDeactivate(bool force)
        {
            if (!isActivated && !force)
            {
                return;
            }

            isActivated = false;
            Deactivate(force);
        }

        public virtual void Initialise()
        {
            view.Initialise();
        }

        public virtual void Destroyed()
        {
        }

        public void SetView(IView view)
        {
            this.view = view as TView;

            // The handlers are attached to the IView parameter, the same object that
            // OnViewDestroyed later detaches from through the stored field.
            view.ViewActivated += OnViewActivated;
            view.ViewDeactivated += OnViewDeactivated;
            view.ViewDestroyed += OnViewDestroyed;

            Initialise();
        }

        private void OnViewDestroyed(IView source)
        {
            view.ViewActivated -= OnViewActivated;
            view.ViewDeactivated -= OnViewDeactivated;
            view.ViewDestroyed -= OnViewDestroyed;

            // The launcher removal happens before Destroyed, so subclass cleanup runs after the
            // pair is no longer registered.
            viewLauncher.RemoveViewAndController(source);
            Destroyed();
        }

        private void OnViewDeactivated(IView source)
        {
            // A deactivation coming from the view is unforced, and the launcher is told the view
            // closed even when the flag was already clear.
            InternalDeactivate(false);
            viewLauncher.OnViewClosed(source);
        }

        private void OnViewActivated(IView source)
        {
            InternalActivate(null, false);
        }
    }
}
