/*
 * Registry linking each ViewType to a controller type with an optional view factory type, and to
 * the controller instance created for it, using a Zenject DiContainer. Map registers the types,
 * one mapping per ViewType, and returns the map for chaining. InstantiateView resolves the
 * factory, builds a view and binds it by its concrete type. InstantiateController creates the
 * controller through the container, gives it the view, binds the view and records the instance.
 * RemoveController removes that binding and record, while UnmapAll and Dispose clear both tables
 * without touching container bindings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Pellabex.UI
{
    public class ControllerMap : IDisposable
    {
        /// <summary>
        /// FactoryType stays null when the single-type Map overload is used, and InstantiateView
        /// throws for such entries.
        /// </summary>
        private class Mapping
        {
            public Mapping(Type controllerType, Type factoryType)
            {
                ControllerType = controllerType;
                FactoryType = factoryType;
            }

            public Mapping(Type controllerType)
            {
                ControllerType = controllerType;
            }

            public Type ControllerType { get; private set; }

            public Type FactoryType { get; private set; }
        }


        private readonly DiContainer container;
        /// <summary>
        /// Holds the registered type pairs. It is filled only by Map and emptied only by UnmapAll.
        /// </summary>
        private readonly Dictionary<ViewType, Mapping> viewTypeToControllerType = new Dictionary<ViewType, Mapping>();
        /// <summary>
        /// Holds at most one live controller per ViewType. It is filled by InstantiateController
        /// and emptied by RemoveController or UnmapAll.
        /// </summary>
        private readonly Dictionary<ViewType,IController> viewTypeToControllerInstance = new Dictionary<ViewType,IController>();

        #region Public methods

        public ControllerMap(DiContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Throws if viewType is already mapped. It returns this, so calls chain, as in
        /// map.Map&lt;A, F&gt;(x).Map&lt;B&gt;(y).
        /// </summary>
        public ControllerMap Map<TController, TViewFactory>(ViewType viewType) where TController : IController
        {
            CheckForMapping(viewType);
            viewTypeToControllerType.Add(viewType, new Mapping(typeof(TController), typeof(TViewFactory)));

            return this;
        }

        public ControllerMap Map<TController>(ViewType viewType) where TController : IController
        {
            CheckForMapping(viewType);
            viewTypeToControllerType.Add(viewType, new Mapping(typeof(TController)));

            return this;
        }

        public bool HasControllerInstance(ViewType viewType)
        {
            return viewTypeToControllerInstance.ContainsKey(viewType);
        }

        public void InstantiateView(ViewType viewType)
        {
            // An unmapped type only logs a warning, but a mapping without a factory throws.
            if (!viewTypeToControllerType.ContainsKey(viewType))
            {
                Debug.LogWarning( "Unable to find view for type " + viewType);
                return;
            }

            Mapping mapping = viewTypeToControllerType[viewType];
            if (mapping.FactoryType == null)
            {
                throw new Exception(string.Format("Missing factory mapping for viewType {0}", viewType));
            }
            // The factory is resolved from the container, so it can receive its own injected
            // dependencies.
            var factory = container.Resolve(mapping.FactoryType) as IViewFactory;
            var viewInstance = factory.Build();

            // The built view is bound by its runtime type, so later resolutions of that type
            // return this instance.
            container.Bind(viewInstance.GetType()).ToInstance(viewInstance);
        }

        public void InstantiateController(ViewType viewType, IView view)
        {
            if (!viewTypeToControllerType.ContainsKey(viewType))
            {
                Debug.LogWarning( "Unable to find controller for type " + viewType);
                return;
            }

            Mapping mapping = viewTypeToControllerType[viewType];
            // container.Instantiate builds the controller and fills its [Inject] members, such as
            // ControllerBase's ViewLauncher.
            var controllerInstance = container.Instantiate(mapping.ControllerType) as IController;

            // SetView subscribes to the view and runs Initialise before the view is bound or the
            // controller recorded.
            controllerInstance.SetView(view);

            container.Bind(view.GetType()).ToInstance(view);
            // Dictionary.Add throws if a controller is already recorded for this viewType, and
            // HasControllerInstance can check that first.
            viewTypeToControllerInstance.Add(viewType, controllerInstance);
            
        }

        public IController  GetControllerInstance(ViewType viewType)
        {
            // The indexer throws KeyNotFoundException when no controller has been instantiated for
            // viewType.
            return viewTypeToControllerInstance[viewType];
        }

        public void RemoveController(IView  view)
        {
            container.Unbind(view.GetType());
            // The record is found by view.ViewType, so the view must report the same type it was
            // instantiated under.
            viewTypeToControllerInstance.Remove(view.ViewType);          
        }

        public void UnmapAll()
        {
            viewTypeToControllerInstance.Clear();
            viewTypeToControllerType.Clear();
        }

        public void Dispose()
        {
            UnmapAll();
        }

        #endregion



        #region Private methods
        /// <summary>
        /// Shared by both Map overloads so that duplicate registrations fail with a message naming
        /// the ViewType.
        /// </summary>
        private void CheckForMapping(ViewType viewType)
        {
            if (viewTypeToControllerType.ContainsKey(viewType))
            {
                throw new Exception(string.Format("ViewType {0} is already mapped", viewType));
            }
        }

        #endregion
    }
}
