/*
 * Runs the raid matchmaking lobby screen. Activate turns the scene object named "Fisherman" to
 * face sideways and mirrors it, and Deactivate puts it back. Meanwhile Update sways that fighter
 * and a "front_near" object together along a small looping path. OnGUI shows a countdown to a
 * forfeit deadline set through SetForfeitTime and raises OnOpponentForfeited when it runs out. The
 * cancel button only forwards its click to OnCancelButtonPressed subscribers.
 */
using TMPro;
using UnityEngine;
using Pellabex.UI;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using Pellabex.Quaneno;
using Zenject;
using System;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
    public class RaidLobbyView : ViewBase
    {

        /// <summary>
        /// Builds the view and makes it the active view of the container injected under the
        /// "UpperLayer" id; Build lets it be used through IViewFactory.
        /// </summary>
        public class Factory : GameObjectFactory<RaidLobbyView>, IViewFactory
        {
            [Zenject.Inject("UpperLayer")]
            IViewContainer parent;

            public override RaidLobbyView Create()
            {
                RaidLobbyView ret = base.Create();
                parent.SetActiveView(ret);
                return ret;
            }

            public IView Build()
            {
                return Create();
            }
        }

        [SerializeField] TextMeshProUGUI searchHeader;
        [SerializeField] TextMeshProUGUI cancelButtonText;
        
        [Inject]
        CameraController cameraController;

        public delegate void CancelButtonPressedEventHandler();

        public event CancelButtonPressedEventHandler OnCancelButtonPressed;

        public delegate void OpponentForfeitEventHandler();

        public event OpponentForfeitEventHandler OnOpponentForfeited;

        DateTime? forfeitTime;

        string forfeitTimeText;

        bool forfeited;

        public GameObject container;
        GameObject fighter = null;
        float cameraMovementPhase;
        Vector3 containerPosition;
        Vector3 fighterPosition;

        public override void Initialise()
        {
        }

        public override void Activate()
        {
            base.Activate();

            // The fighter's position is saved here so that Update can sway it around that point
            // and Deactivate can restore it.
            fighter = GameObject.Find("Fisherman");
            fighter.transform.localRotation = new Quaternion();
            // A -90 degree turn about world Y together with a negative X scale mirrors the fighter
            // for the lobby pose.
            fighter.transform.Rotate(0, -90, 0, Space.World);
            fighter.transform.localScale = new Vector3(-1, 1, 1);

            cameraMovementPhase = 0f;
            fighterPosition = fighter.transform.position;

            searchHeader.SetLocale("searching_fellow_header");
            cancelButtonText.SetLocale("cancel");
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Clears the rotation and scale set in Activate and puts the fighter back where
            // Activate found it, removing any sway offset.
            fighter = GameObject.Find("Fisherman");
            fighter.transform.localRotation = new Quaternion();
            fighter.transform.localScale = new Vector3(1, 1, 1);
            fighter.transform.position = fighterPosition;
        }

        void OnGUI()
        {
            if (forfeitTime != null)
            {
                // The remaining time is measured against the server-adjusted UTC clock, so it can
                // be negative once the deadline has passed.
                TimeSpan timeSpan = forfeitTime.Value.Subtract(DateUtils.GetUTCNowWithServerOffset());
                forfeitTimeText = string.Format("Next fight: {0}", timeSpan.ToShortFormat());
                
                // A 500 by 100 label centred horizontally and placed 150 pixels above the screen's
                // vertical centre.
                GUI.Label(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 150, 500, 100), forfeitTimeText);

                // This fires once the remaining time reaches zero or the deadline has passed.
                // The forfeited flag keeps it from firing
                // more than once per SetForfeitTime.
                if (timeSpan.TotalSeconds <= 0 && !forfeited)
                {
                    HandleForfeit();
                }
            }
        }

        void Update()
        {
            if(container != null)
            {
                // The phase advances 5 degrees per frame, not per second, and wraps past 360 so it
                // stays small.
                cameraMovementPhase += 5f;
                if(cameraMovementPhase > 360f)
                {
                    cameraMovementPhase -= 360f;
                }
                // X follows the phase and Y twice the phase, which traces a figure-eight of radius
                // 0.1. Example: at 45 degrees the offset is about (0.071, 0.1, 0); at 90 degrees
                // it is (0, 0, 0).
                Vector3 newPosition = new Vector3(Mathf.Cos(cameraMovementPhase * Mathf.PI / 180.0f) * 0.1f, Mathf.Sin(cameraMovementPhase * 2.0f * Mathf.PI / 180.0f) * 0.1f, 0);
                container.transform.localPosition = containerPosition + newPosition;
                fighter.transform.position = fighterPosition + newPosition;
            }
            else
            {
                // Keeps searching for the container each frame until it exists, then records its
                // base position once, so the sway stays around that starting point.
                container = GameObject.Find("front_near");
                if(container != null)
                {
                    containerPosition = container.transform.localPosition;
                }
            }
        }


        public override ViewType ViewType
        {
            get
            {
                return ViewType.RaidLobby;
            }
        }

        public void SetRaidCamera()
        {
        }

        public void OnCancelButtonClick()
        {
            if (OnCancelButtonPressed != null)
            {
                OnCancelButtonPressed();
            }
        }

        void HandleForfeit()
        {
            forfeited = true;
            if(OnOpponentForfeited != null)
            {
                OnOpponentForfeited();
            }
        }

        public void SetForfeitTime(DateTime forfeitTime)
        {
            this.forfeitTime = forfeitTime;
            // Clearing the flag lets each new deadline raise OnOpponentForfeited once.
            forfeited = false;
        }

    }
}
