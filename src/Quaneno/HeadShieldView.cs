/*
 * Drives a shield icon whose size and color follow a fill value set through SetFill. Each frame
 * the icon turns to face the camera position from CameraController and picks its color from fill
 * bands. When fill is exactly zero it resets to full size and blinks red.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class HeadShieldView : MonoBehaviour
    {
        private float fill;

        private int blinkingCounter;
        private bool blink;

        private Image icon;
        private CameraController cameraController;

        public void SetFill(float fill)
        {
            // The stored fill is clamped to at least 0 before Update reads it for the color and
            // blink logic.
            this.fill = Mathf.Max(0, fill);
            transform.localScale = new Vector3(fill, fill, 1);
        }

        private void Start() {
            icon = GetComponent<Image>();
            cameraController = FindObjectOfType<CameraController>();
        }

        private void Update() {
            transform.rotation = new Quaternion(0, 0, 0, 0);
            transform.LookAt(cameraController.CameraPosition, Vector3.up);

            // Only exact zero triggers blinking; a small positive fill such as 0.01 falls into the
            // steady red band instead.
            if(fill == 0) {
                //If health is 0, the icon will start flashing red every 10 frames
                icon.enabled = blink;
                icon.color = Color.red;

                // blinkingCounter starts at 0, so on the first empty frame the icon is hidden and
                // blink flips on at once.
                blinkingCounter--;
                
                if (blinkingCounter <= 0) {
                    blinkingCounter = 10;
                    blink = !blink;
                }

                transform.localScale = new Vector3(1, 1, 1);
            } else {
                //Otherwise, its color will match the current health
                icon.enabled = true;
                // The bands are below 0.35 red, below 0.65 yellow, below 0.85 green and blue
                // otherwise. So 0.5 shows yellow and 0.9 shows blue.
                if (fill < 0.35f) {
                    icon.color = Color.red;
                } else if (fill < 0.65f) {
                    icon.color = Color.yellow;
                } else if (fill < 0.85f) {
                    icon.color = Color.green;
                } else {
                    icon.color = Color.blue;
                }
            }
            
        }
    }
}
