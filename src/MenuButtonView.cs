/*
 * Drives one menu button's look: a localized label that fades in or out, enabled and disabled
 * icons, two marker objects, a pulse effect and a preferred layout height. Awake sets the label
 * key, hides the label, enables the button, hides the red marker and records the icon's resting
 * position. SetActive and SetInActive then switch the label and height together. The height is the
 * first measured rect height times a scale, so it is unknown until SetInActive has run once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex
{
    namespace Quaneno
    {
        public class MenuButtonView : MonoBehaviour 
        {
            [SerializeField] private string buttonLocaleKey;
            [SerializeField] private TMPro.TextMeshProUGUI menuButtonLabel;
            [SerializeField] private UnityEngine.UI.Image enabledIcon;
            [SerializeField] private UnityEngine.UI.Image disabledIcon;
            [SerializeField] private UnityEngine.UI.Button button;
            [SerializeField] private GumPulse pulseEffect;
            [SerializeField] private RedRooster redRooster;
            [SerializeField] private RedRooster greenRooster;

            /// <summary>
            /// Static and not const, so a change applies to every button on its next SetActive
            /// call.
            /// </summary>
            public static float ACTIVE_BUTTON_SCALE = 1.3f;

            //Internal
            private bool active;
            /// <summary>
            /// NaN marks "not measured yet"; float.Equals treats NaN as equal to NaN, so the check
            /// in SetInActive works where == would not.
            /// </summary>
            private float defaultHeight = float.NaN;
            /// <summary>
            /// Captured before any pulse can move the icon, so EnablePulse(false) can put it back.
            /// </summary>
            private Vector2 startPosition;

            void Awake() {
                menuButtonLabel.SetLocale(buttonLocaleKey);
                HideLabel(false);
                SetEnabled(true);
                redRooster.Hide();
                startPosition = enabledIcon.GetComponent<RectTransform>().anchoredPosition;
            }

            void OnEnable() {
                if (!active) {
                    HideLabel(false);
                }
            }

            public void SetActive(bool useFade) {
                this.active = true;
                ShowLabel(useFade);
                // With the scale at 1.3 and a measured height of 100, preferredHeight becomes 0.3
                // × 100 = 30.
                SetHeight(ACTIVE_BUTTON_SCALE-1f);
            }

            public void SetInActive(bool useFade) {
                this.active = false;
                HideLabel(useFade);
                // Measured only on the first call and then kept, so later calls still use that
                // first height.
                if (defaultHeight.Equals(float.NaN)) {
                    defaultHeight = GetComponent<RectTransform>().rect.height;
                }
                // A negative preferredHeight tells LayoutElement to leave the preferred height
                // unset, so the normal layout size applies.
                SetHeight(-1f);
            }

            public void ShowLabel(bool useFade) {
                if (useFade) {
                    // The 0.01-second fade in the else branch is effectively instant; ignoring
                    // timescale lets the fades still play while the game is paused.
                    menuButtonLabel.CrossFadeAlpha(1f, 0.2f, ignoreTimeScale: true);
                } else {
                    menuButtonLabel.CrossFadeAlpha(1f, 0.01f, ignoreTimeScale: true);
                }
            }
            
            public void HideLabel(bool useFade) {
                if (useFade) {
                    menuButtonLabel.CrossFadeAlpha(0f, 0.1f, ignoreTimeScale: true);
                } else {
                    menuButtonLabel.CrossFadeAlpha(0f, 0.01f, ignoreTimeScale: true);
                }
            }

            public void SetHeight(float scale) {
                var layout = GetComponent<LayoutElement>();
                layout.preferredHeight = defaultHeight*scale;
            }

            public void SetVisibility(bool visible) {
                this.gameObject.SetActive(visible);
            }

            public void ShowRooster(bool show) {
                if (show) {
                    redRooster.Show();
                } else {
                    redRooster.Hide();
                }
            }

            public void ShowUpgradeRooster(bool show) {
                // greenRooster may be left unassigned, so it is checked; redRooster is not checked
                // anywhere.
                if (greenRooster != null) {
                    if (show) {
                        greenRooster.Show();
                    } else {
                        greenRooster.Hide();
                    }
                }
            }

            public void EnablePulse(bool isEnabled) {
                pulseEffect.enabled = isEnabled;
                if (!isEnabled) {
                    // Restores the icon position recorded in Awake, since the pulse may have left
                    // the icon displaced.
                    enabledIcon.GetComponent<RectTransform>().anchoredPosition = startPosition;
                }
            }

            public void SetEnabled(bool visible) {
                if (visible) {
                    enabledIcon.gameObject.SetActive(true);
                    disabledIcon.gameObject.SetActive(false);
                    button.interactable = true;
                } else {
                    enabledIcon.gameObject.SetActive(false);
                    disabledIcon.gameObject.SetActive(true);
                    button.interactable = false;
                }
            }
        }
    }
}
