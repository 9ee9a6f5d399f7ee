/*
 * Runs the map's overlay: the info box with its blocker, the close button, a disabler and the
 * tutorial progress bar. MapView creates it, calls Initialize with the map camera, passes in the
 * node view being shown through SetCurrentNodeView or SetInfoBoxData, and listens for its play and
 * close events. That stored node view is the one whose pulse is stopped or restored as the info
 * box opens and closes.
 */
namespace Pellabex.Quaneno
{
    using System;

    using UnityEngine;
    using UnityEngine.UI;

    using Pellabex.Assets;
    using Pellabex.DLS;

    public class MapUIView : MonoBehaviour
    {
        public GameObject nodes;
        public GameObject infoContainer;
        public MapInfoBox info;
        public GameObject closeButton;
        public GameObject disabler;
        public RectTransform container;
        public GameObject blocker;
        public TutorialProgressBar tutorialProgressBar;
        public RectTransform dialogContainer;

        /// <summary>
        /// Set to one in Initialize and passed to the info box on every SetInfoBoxData; nothing
        /// here changes it afterwards.
        /// </summary>
        public float childScale
        {
            get;
            private set;
        }

        public delegate void DragEventHandler(float x);
        public event DragEventHandler OnDrag;

        public delegate void CloseButtonEventHandler();
        public event CloseButtonEventHandler OnCloseButton;

        public delegate void PlayButtonEventHandler(int index);
        public event PlayButtonEventHandler OnPlayButton;

        public delegate void RefreshNodeHandler(int index);
        public event RefreshNodeHandler OnRefreshNode;

        private Camera mapCamera;
        private Canvas canvas;
        private IMapNodeView currentNodeView = null;

        public void Initialize(Camera cam)
        {
            blocker.SetActive(false);
            mapCamera = cam;

            canvas = GetComponent<Canvas>();
            canvas.worldCamera = mapCamera;
            canvas.planeDistance = 1f;

            childScale = 1f;

            info.OnClick += new MapInfoBox.ClickHandler(Info_OnClick);

            // Only while the tutorial is incomplete is the bar shown and the DLS action that hides
            // it registered.
            if (!Global.TutorialComplete)
            {
                DLSManager.RegisterAction("MainMenu.HideTrainingProgress", new Action(HideTutorialProgressBar));
            }
            
            tutorialProgressBar.gameObject.SetActive(!Global.TutorialComplete);
        }

        private void Info_OnClick(int index)
        {
            // Hidden with fromPlayButton set to true so that the current node's pulse is not
            // restored when the player chooses to play.
            HideInfoBox(true);

            if (OnPlayButton != null)
            {
                OnPlayButton(index);
            }
        }

        public void CloseButton()
        {
            if (OnCloseButton != null)
            {
                OnCloseButton();
            }
        }

        public void ToggleInfoBox()
        {
            // The blocker is set from the box's state before the box flips, so both end up
            // matching; the box's position is refreshed only when it appears.
            blocker.SetActive(!info.gameObject.activeSelf);
            info.gameObject.SetActive(!info.gameObject.activeSelf);
            if (info.gameObject.activeSelf)
            {
                info.UpdatePosition();
            }
        }

        public void ShowInfoBox(IMapNodeView mapNode)
        {
            mapNode.DisablePulse();

            blocker.SetActive(true);
            info.gameObject.SetActive(true);
            info.UpdatePosition();

            DLSManager.DispatchEvent("ON_MAP_INFO_BOX_ENTER");
        }

        public void EnableCurrentNodePulse(bool enable)
        {
            if (enable)
            {
                // Acts on the view last given through SetCurrentNodeView or SetInfoBoxData.
                currentNodeView.EnablePulse();
            }
            else
            {
                currentNodeView.DisablePulse();
            }
        }

        public void HideInfoBox(bool fromPlayButton = false)
        {
            blocker.SetActive(false);
            info.gameObject.SetActive(false);

            // Example: the stored view has index 4 and Global.mapNodeIndex is 4; dismissing the
            // box restarts that node's pulse, while closing it through play leaves the pulse off.
            if (!fromPlayButton && currentNodeView != null && currentNodeView.GetIndex() == Global.mapNodeIndex)
            {
                currentNodeView.EnablePulse();
            }
        }

        public void SetCurrentNodeView(IMapNodeView currentView)
        {
            currentNodeView = currentView;
        }

        public void HideTutorialProgressBar()
        {
            tutorialProgressBar.gameObject.SetActive(false);
        }

        public void ShowTutorialProgressBar()
        {
            tutorialProgressBar.gameObject.SetActive(true);
        }

        public void AddTutorialProgressBlock(int index)
        {
            tutorialProgressBar.AddProgressBlock(index);
        }
        /// <summary>
        /// MapView calls this just before destroying the overlay.
        /// </summary>
        public void HideAll()
        {
            blocker.SetActive(false);
            info.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
        }

        public void SetInfoBoxData(SMMapNode node, GameObject target, int index, IMapNodeView sourceView)
        {
            currentNodeView = sourceView;
            info.Initialize(node, target, mapCamera, index, childScale);
        }

        public void ShowDisabler(bool show)
        {
            disabler.SetActive(show);
        }
        
        public void SetScrolledPosition(Vector3 position)
        {
            container.anchoredPosition = position;
        }

        public void Refresh()
        {
            if (tutorialProgressBar != null)
            {
                tutorialProgressBar.Refresh();
            }
        }
    }
}
