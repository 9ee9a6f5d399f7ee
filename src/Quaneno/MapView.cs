/*
 * Builds and drives the 3D level map. Initialize creates the overlay UI and a draggable container
 * holding two terrain squares, places a gate or plain node view on the placeholder for each node,
 * and gives each node a status from its position relative to the current node. Drag moves a
 * clamped target scroll position, and Update eases the container toward it every frame while
 * keeping the map and overlay aligned with the parent panel. Node taps and the info box's play and
 * close buttons become this view's events. DLS actions registered in Initialize let dialog scripts
 * open info boxes, toggle pulses and feed the tutorial bar, and Deactivate destroys what
 * Initialize built.
 */
namespace Pellabex.Quaneno
{
    using System;
    using System.Collections.Generic;

    using Zenject;

    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    using Pellabex.Assets;
    using Pellabex.DLS;
    using Pellabex.UI;

    public class MapView : ViewBase
    {
        [SerializeField]
        private LoadingSpinnerView loadingSpinner;

        public delegate void NodeSelectedEventHandler(SMMapNode node);
        public event NodeSelectedEventHandler OnNodeSelected;

        public delegate void PlayButtonEventHandler(SMMapNode node);
        public event PlayButtonEventHandler OnPlayButton;

        public event CloseButtonClickEventHandler<MapView> CloseSelected;

        private bool handlersAdded = false;

        /// <summary>
        /// Lets the view system build map views through IViewFactory by returning the product of
        /// Create.
        /// </summary>
        public class Factory : GameObjectFactory<MapView>, IViewFactory
        {
            public IView Build()
            {
                return Create();
            }
        }

        public override ViewType ViewType { get { return ViewType.MapView; } }

        private List<SMMapNode> nodeList;
        private List<IMapNodeView> nodeObjects;

        private GameObject mapContainer;
        private GameObject terrainContainer;
        private GameObject nodeContainer;

        /// <summary>
        /// viewPosition is the scroll target that Drag moves and clamps between bottomPosition and
        /// topPosition; easedPosition is the value actually applied to the node container, trailing
        /// the target in Update.
        /// </summary>
        private float viewPosition;
        private float easedPosition;
        private float bottomPosition;
        private float topPosition;

        private int nodeFocus;

        private int currentNode;
        /// <summary>
        /// Index of the node whose info box was last opened, or -1; opening the same index again
        /// toggles the box instead of rebuilding it.
        /// </summary>
        private int infoNode;

        private MapUIView ui;
        private Camera uiCamera;

        private DragableArea drag;

        private int selectedNode;

        private List<GameObject> nodePositions;

        private RectTransform parentRectTransform = null;

        private Action dialogCallback;

        private IMapNodeView currentNodeView;

        /// <summary>
        /// True only from the end of Initialize until MenuTweenComplete; ShowCurrentNodeInfo does
        /// nothing outside that window.
        /// </summary>
        private bool initialised;

        public void Initialize(List<SMMapNode> nodeList, int currentNode)
        {
            // The map camera is found by name, so the scene must contain an object called
            // MapCamera that has a Camera.
            uiCamera = GameObject.Find("MapCamera").GetComponent<Camera>();

            parentRectTransform = this.transform.parent as RectTransform;

            this.currentNode = currentNode;
            viewPosition = 0;
            topPosition = 0;
            // The loop below raises top to the largest placeholder position, never below 0, and
            // lowers bottom to the smallest.
            bottomPosition = float.MaxValue;
            nodeFocus = -1;
            infoNode = -1;
            selectedNode = -1;

            this.nodeList = nodeList;
            this.nodeObjects = new List<IMapNodeView>();
            this.nodePositions = new List<GameObject>();

            // Clears any overlay and map left from an earlier Initialize before new ones are
            // built.
            DestroyChildren();

            ui = MonoBehaviour.Instantiate<MapUIView>(Resources.Load<MapUIView>("Prefabs/Map/MapUI"));
            ui.OnCloseButton += new MapUIView.CloseButtonEventHandler(Ui_OnCloseButton);
            ui.Initialize(uiCamera);

            mapContainer = new GameObject("Map");

            drag = MonoBehaviour.Instantiate<DragableArea>(Resources.Load<DragableArea>("Prefabs/Map/DragableArea"));

            // Add a container to drag which is then placed inside mapContainer 
            nodeContainer = new GameObject("NodeContainer");
            terrainContainer = new GameObject("TerrainContainer");

            // The hierarchy runs map container, draggable area, node container, terrain; node
            // views are also parented to the node container, so moving it scrolls the nodes and
            // the terrain together.
            drag.transform.parent = mapContainer.transform;
            drag.transform.localPosition = Vector3.zero;

            nodeContainer.transform.parent = drag.transform;
            terrainContainer.transform.parent = nodeContainer.transform;

            // Add terrain squares
            AddTerrainSquare("Prefabs/Map/MapSquareOne");
            // Placeholders are collected in the order the squares are added, so node i uses the
            // ith placeholder across both squares.
            AddTerrainSquare("Prefabs/Map/MapSquareTwo");

            // Enable fog
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            // Linear fog is switched on for the whole scene here and switched off again only in
            // OnCloseClick.
            RenderSettings.fogStartDistance = 199.89f;
            RenderSettings.fogEndDistance = 202.78f;
            RenderSettings.fogColor = new Color(0.63f, 0.88f, 0.81f);

            mapContainer.transform.localPosition = new Vector3(0, 0, 200f);

            drag.OnDragEvent += Drag_OnDrag;

            // Iterate over nodes and place them into the map
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Check that the index is within range, in the case of an error we don't have correct placeholders set up in the scene
                if (i < nodePositions.Count)
                {
                    // Placeholders move with the node container, so a placeholder's world x
                    // already includes the container's offset; subtracting that offset, once the
                    // current node has set it, keeps every dragPosition in the same unscrolled
                    // frame.
                    float dragPosition = nodePositions[i].transform.position.x - nodeContainer.transform.parent.TransformVector(nodeContainer.transform.localPosition).x;
                    float index = i;

                    SMMapNode node = nodeList[i];

                    IMapNodeView mapNode = null;
                    switch (node.Type)
                    {
                        // Rank, level and currency nodes become gates; every other type gets the
                        // plain node prefab.
                        case "currency":
                        case "rank":
                        case "level":
                            mapNode = UnityEngine.Object.Instantiate<MapRankGate>(Resources.Load<MapRankGate>("Prefabs/Map/MapRankGate"));
                            break;
                        default:
                            mapNode = UnityEngine.Object.Instantiate<MapNodeView>(Resources.Load<MapNodeView>("Prefabs/Map/MapNode"));
                            break;
                    }

                    if (mapNode != null)
                    {
                        GameObject obj = ((MonoBehaviour)mapNode).gameObject;

                        if (obj != null)
                        {
                            // Parented without keeping its world position, then given identity
                            // rotation and unit scale, so only SetAnchor decides its placement.
                            obj.transform.SetParent(nodeContainer.transform, false);
                            obj.transform.localRotation = new Quaternion();
                            obj.transform.localScale = new Vector3(1, 1, 1);
                            obj.name = "MapNode" + node.Index;
                        }

                        mapNode.OnClick += new ClickHandler(NodeView_OnClick);
                        mapNode.SetAnchor(nodePositions[i], uiCamera);
                        mapNode.SetNodeType(node.Type);

                        nodeObjects.Add(mapNode);
                        
                        // The view focuses on the current node, or on the last node when
                        // currentNode is past the end; for example, currentNode 12 with 10 nodes
                        // focuses node 9.
                        if (i == currentNode || ((currentNode >= nodeList.Count) && (i == nodeList.Count - 1)))
                        {
                            viewPosition = dragPosition;
                            // The eased position starts at this unclamped value, and Update then
                            // glides it toward the clamped target.
                            easedPosition = viewPosition;
                            nodeContainer.transform.localPosition = new Vector3(-viewPosition, 0, 0);
                            currentNodeView = mapNode;
                        }

                        // Status by index: with currentNode 3, nodes 0 to 2 are Open, node 3 is
                        // Selected and later nodes are Closed; when currentNode is past the end,
                        // every node is Open.
                        mapNode.Initialize(i, node, i < currentNode ? MapNodeStatus.Open : (i == currentNode ? MapNodeStatus.Selected : MapNodeStatus.Closed));
                    }

                    if (topPosition < dragPosition)
                    {
                        topPosition = dragPosition;
                    }

                    if (bottomPosition > dragPosition)
                    {
                        bottomPosition = dragPosition;
                    }
                }
            }

            // Add one scaled unit to allow the last and first nodes to be clicked easily
            bottomPosition = bottomPosition + 1;

            // Check we're not dragging off the end
            if (viewPosition < bottomPosition) viewPosition = bottomPosition;
            // This clamp runs before the tutorial shift below lowers topPosition, so the lower
            // bound first takes effect on the next Drag.
            if (viewPosition > topPosition) viewPosition = topPosition;

            // Modify the top position to auto scroll to the dojo call tutorial after stage 1 is complete
            if (!Global.TutorialComplete) topPosition -= 2f;

            // Add handlers
            ui.OnPlayButton += new MapUIView.PlayButtonEventHandler(Ui_OnPlayButton);
            ui.OnRefreshNode += new MapUIView.RefreshNodeHandler(Ui_OnRefreshNode);

            HideLoadingSpinner();

            // Called once here so the container and overlay take their positions before the first
            // frame.
            Update();

            if (currentNodeView != null)
            {
                ui.SetCurrentNodeView(currentNodeView);
            }

            initialised = true;

            // Each action is unregistered before it is registered, and Deactivate unregisters the
            // same four names.
            DLSManager.Unregister("MapView.EnableInstantOpen");
            DLSManager.RegisterAction<bool>("MapView.EnableInstantOpen", EnableInstantOpen);

            DLSManager.Unregister("MapView.ShowCurrentNodeInfo");
            DLSManager.RegisterAction("MapView.ShowCurrentNodeInfo", ShowCurrentNodeInfo);

            DLSManager.Unregister("MapView.EnableCurrentNodePulse");
            DLSManager.RegisterAction<bool>("MapView.EnableCurrentNodePulse", EnableCurrentNodePulse);

            DLSManager.Unregister("MapView.AddTutorialProgressBlock");
            DLSManager.RegisterAction<int>("MapView.AddTutorialProgressBlock", ui.AddTutorialProgressBlock);
        }

        private bool instantOpenEnabled = true;

        /// <summary>
        /// Set from dialog scripts; while false, MenuTweenComplete does not open the current node's
        /// info box.
        /// </summary>
        private void EnableInstantOpen(bool enabled)
        {
            instantOpenEnabled = enabled;
        }

        public void DisableNodePulse(int nodeIndex)
        {
            ((MapNodeView)nodeObjects[nodeIndex]).DisablePulse();
        }

        public void EnableCurrentNodePulse(bool enabled)
        {
            ui.EnableCurrentNodePulse(enabled);
        }

        public void HideInfoBox()
        {
            if (ui != null)
            {
                ui.HideInfoBox(false);
            }
        }

        /// <summary>
        /// Hides the overlay's parts before destroying it, then nulls both references so a second
        /// call finds nothing to destroy.
        /// </summary>
        private void DestroyChildren()
        {
            if (ui != null)
            {
                ui.HideAll();
                Destroy(ui.gameObject);
                ui = null;
            }

            if (mapContainer != null)
            {
                Destroy(mapContainer.gameObject);
                mapContainer = null;
            }
        }

        /// <summary>
        /// Bound in PlayDialogDLS for the dialog script to call: it lifts the disabler and then
        /// runs the stored callback.
        /// </summary>
        private void FinishDialog()
        {
            if (ui != null)
            {
                ui.ShowDisabler(false);
            }
            
            if (dialogCallback != null)
            {
                dialogCallback();
            }
        }

        private void Drag_OnDrag(float x)
        {
            Drag(x);
        }

        void NodeView_OnClick(IMapNodeView source, int index)
        {
            // The tapped view becomes the one the next info box opens from and whose pulse that
            // box stops.
            currentNodeView = source;

            if (OnNodeSelected != null)
            {
                OnNodeSelected(nodeList[index]);
            }
        }

        public void ShowNodeInfo(int index)
        {
            // Example: if index 2 is open and tapped again, the same box toggles; tapping index 3
            // loads its node and placeholder into the box and shows it only if the overlay is
            // active, while infoNode becomes 3 either way.
            if (index == infoNode)
            {
                ui.ToggleInfoBox();
            }
            else
            {
                selectedNode = index;

                if (ui != null && ui.isActiveAndEnabled)
                {
                    ui.SetInfoBoxData(nodeList[index], nodePositions[index], index, currentNodeView);
                    ui.ShowInfoBox(currentNodeView);
                }

                infoNode = index;
            }
        }

        public override void MenuTweenComplete()
        {
            base.MenuTweenComplete();

            if (instantOpenEnabled)
            {
                ShowCurrentNodeInfo();
            }

            // Cleared after the first completed tween, so later DLS calls to show the current
            // node's info do nothing.
            initialised = false;
        }

        private void ShowCurrentNodeInfo()
        {
            if (initialised)
            {
                // No box is shown when currentNode is past the last node.
                if (currentNode < nodeList.Count)
                {
                    ShowNodeInfo(currentNode);
                }
            }
        }

        public void Refresh()
        {
            ui.Refresh();
        }

        public void PlayDialogDLS(string dialogDLSfile, Action callback)
        {
            dialogCallback = callback;

            if (ui != null)
            {
                ui.ShowDisabler(true);
            }

            // The finish action is bound after the reset and before the dialog data is loaded and
            // its trigger event dispatched.
            DLSManager.Reset();

            DLSManager.Unregister("MapView.FinishDialog");
            DLSManager.RegisterAction("MapView.FinishDialog", FinishDialog);

            DLSManager.ProcessDLSData(AssetManager.GetUnityAsset<TextAsset>(dialogDLSfile).text);
            DLSManager.DispatchEvent("TRIGGER_DIALOG");
        }

        private void Ui_OnPlayButton(int index)
        {
            // Indexes beyond the node list are ignored.
            if (nodeList.Count > index)
            {
                if (OnPlayButton != null)
                {
                    OnPlayButton(nodeList[index]);
                }
            }
        }

        private void Ui_OnRefreshNode(int index)
        {
        }

        private void Ui_OnCloseButton()
        {
            OnCloseClick();
        }

        private void AddTerrainSquare(string name)
        {
            GameObject instance = GameObject.Instantiate((GameObject)Resources.Load(name));
            instance.transform.parent = terrainContainer.transform;
            SquareNodeList list = instance.GetComponent<SquareNodeList>();

            if (list != null)
            {
                for (int i = 0; i < list.nodes.Length; i++)
                {
                    nodePositions.Add(list.nodes[i]);
                    // Placeholders are hidden; they only supply positions and rotations for the
                    // node views.
                    list.nodes[i].SetActive(false);
                }
            }
        }

        public void OpenNode(SMMapNode mapNode)
        {
            // Moves the current index to this node and marks its view Selected, which for a gate
            // turns its pulse on; the previous current node's view is not changed here.
            currentNode = mapNode.Index;
            IMapNodeView nodeView = nodeObjects[mapNode.Index];
            if (nodeView != null)
            {
                nodeView.SetStatus(MapNodeStatus.Selected);
                nodeView.SetNodeType(mapNode.Type);
            }
        }

        public void ResetNode(SMMapNode mapNode)
        {
            IMapNodeView nodeView = nodeObjects[mapNode.Index];
            if (nodeView != null)
            {
                // For a gate, setting Open plays the opening animation before its look is redrawn.
                nodeView.SetStatus(MapNodeStatus.Open);
            }
        }

        public void Drag(float x)
        {
            // Example: with bottom 3, top 12 and target 11, a drag of 4 gives 15, which is clamped
            // to 12; the container follows in Update.
            viewPosition = viewPosition + x;

            if (viewPosition < bottomPosition)
            {
                viewPosition = bottomPosition;
            }

            if (viewPosition > topPosition)
            {
                viewPosition = topPosition;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Each frame the eased position covers 11 percent of the remaining gap: moving from 0
            // toward 10, it reads 1.1 and then 2.079.
            easedPosition = Mathf.Lerp(easedPosition, viewPosition, 0.11f);

            nodeContainer.transform.localPosition = new Vector3(-easedPosition, 0, 0);

            // If we are in a UI GameObject, update the scroll position relative to the screen
            if (this.transform.parent != null && ui != null && mapContainer != null)
            {
                Vector3 anchoredPosition = parentRectTransform.anchoredPosition;

                // The vertical offset is the screen's height-to-width ratio times the reference
                // width, so a screen twice as tall as it is wide gives twice the reference width;
                // the overlay uses that offset in its own units, and the 3D container uses it
                // divided by 100 with z held at 200.
                mapContainer.transform.localPosition = (anchoredPosition / 100) + new Vector3(0, ((float)Screen.height / (float)Screen.width * ViewUtils.REF_WIDTH) / 100, 200);

                ui.SetScrolledPosition(anchoredPosition + new Vector3(0f, ((float)Screen.height / (float)Screen.width * ViewUtils.REF_WIDTH), 0f));

                // The overlay and the map root are created without a parent, so they are shown or
                // hidden here to follow this view.
                ui.gameObject.SetActive(gameObject.activeSelf);
                mapContainer.gameObject.SetActive(gameObject.activeSelf);
            }
        }

        public override void Activate()
        {
            base.Activate();
        }

        public override void Deactivate()
        {
            // The view objects are destroyed here, and so are the handlers registered in Initialize
            // that reach them.
            DLSManager.Unregister("MapView.EnableInstantOpen");
            DLSManager.Unregister("MapView.ShowCurrentNodeInfo");
            DLSManager.Unregister("MapView.EnableCurrentNodePulse");
            DLSManager.Unregister("MapView.AddTutorialProgressBlock");

            if (nodeObjects != null)
            {
                for (int i = 0; i < nodeObjects.Count; i++)
                {
                    if (nodeObjects[i] != null)
                    {
                        GameObject obj = ((MonoBehaviour)nodeObjects[i]).gameObject;
                        if (obj != null)
                        {
                            UnityEngine.Object.Destroy(obj);
                        }
                    }
                }

                // Nulled so a second Deactivate skips the loop.
                nodeObjects = null;
            }

            DestroyChildren();

            base.Deactivate();
        }

        public void HideLoadingSpinner()
        {
            // The second check uses Unity's object equality, which treats a destroyed GameObject
            // as null, so a spinner whose object was destroyed is skipped.
            if (loadingSpinner != null && !loadingSpinner.gameObject.Equals(null))
            {
                loadingSpinner.gameObject.SetActive(false);
            }
        }

        public void ShowLoadingSpinner()
        {
            if (loadingSpinner != null && !loadingSpinner.gameObject.Equals(null))
            {
                loadingSpinner.gameObject.SetActive(true);
            }
        }

        public void OnCloseClick()
        {
            // Disable fog
            RenderSettings.fog = false;

            // Fog is already off by the time CloseSelected listeners run.
            if (CloseSelected != null)
            {
                CloseSelected(this);
            }
        }
    }
}
