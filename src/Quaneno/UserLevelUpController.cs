/*
 * Plays the level-up sequence. Activate reads the return view from the passed data, moves the main
 * menu camera and starts the menu fighter's level-up animation. It then subscribes to the view's
 * camera and close events before initialising the view with the same data. The view's events drive
 * camera shakes and a close-up move. On close, the fighter's level-up state is finished and the
 * launcher returns to the stored view. Deactivate removes the four subscriptions.
 */
using Zenject;
using UnityEngine;
using Pellabex.UI;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
    public class UserLevelUpController : ControllerBase<UserLevelUpView>
    {
        [Inject]
        private ViewLauncher viewLauncher;

        [Inject]
        private CameraController cameraController;

        // The menu fighter view.
        private MenuFighterView menuFighterView;

        // The return view.
        private ViewType backViewType;



        public override void Initialise()
        {
            
        }


        public override void Activate(object passthroughData, bool force)
        {
            // passthroughData must be a UserLevelUpView.Data, or this line throws. The same object
            // is later passed to view.Initialize.
            backViewType = (passthroughData as UserLevelUpView.Data).backViewType;

            cameraController.GetCamera<MainMenuCamera>().GoToLevelUpViewPosition();
            cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();

            // Get the menu fighter view.
            menuFighterView = GameObject.FindObjectOfType<MenuFighterView>();

            menuFighterView.TriggerLevelUpAnimation();

            // Register to the view events.
            view.OnCameraShake += StartCameraShake;
            view.ChangeCameraClose += ChangeCameraClose;
            view.LevelAnimComplete += OnLevelAnimComplete;
            view.OnClose += OnClose;

            // Runs after the event subscriptions, so events the view raises from here on reach
            // these handlers.
            view.Initialize(passthroughData as UserLevelUpView.Data);
        }


        private void StartCameraShake()
        {
            cameraController.GetCamera<MainMenuCamera>().StartShakeTween(2f, 0.03f);
        }


        private void ChangeCameraClose()
        {
            cameraController.GetCamera<MainMenuCamera>().GoToLevelUpClosePosition();
            cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
        }


        private void OnLevelAnimComplete()
        {
            cameraController.GetCamera<MainMenuCamera>().StartShakeTween(0.1f, 0.5f);
        }


        private void OnClose(UserLevelUpView source)
        {
            // Finishes the fighter's level-up state before the view changes away.
            menuFighterView.PostLevelUp();

            // Returns to the customise or guild views first move the camera to the customise
            // position and clear its snapshot. Other return views leave the camera as it is.
            if (backViewType == ViewType.CustomiseEquipment || backViewType == ViewType.Guild)
            {
                cameraController.GetCamera<MainMenuCamera>().GoToCustomiseMenuPosition();
                cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
            }

            viewLauncher.ChangeView(backViewType);
        }


        public override void Deactivate(bool force)
        {
            // Unregister from the view events.
            view.ChangeCameraClose -= ChangeCameraClose;
            view.OnCameraShake -= StartCameraShake;
            view.OnClose -= OnClose;
            view.LevelAnimComplete -= OnLevelAnimComplete;
        }
    }
}
