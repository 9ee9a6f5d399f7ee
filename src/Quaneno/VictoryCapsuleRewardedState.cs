/*
 * Shows the rewarded capsule with its "open me" label. Flash hides the capsule image, the label
 * and this object's own Image, then runs a GumFlash highlight; its callback turns all three back
 * on and then calls onFlashInComplete.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(GumFlash))]
    public class VictoryCapsuleRewardedState : VictoryCapsuleBaseState
    {
        [SerializeField] private Image victoryCapsuleImage;
        [SerializeField] private TextMeshProUGUI openMeText;
        private bool willFlash;

        private Image image;
        private GumFlash flash;

        private void Awake()
        {
            image = GetComponent<Image>();
            flash = GetComponent<GumFlash>();
        }

        public override void Activate(User user)
		{
            base.Activate(user);
            openMeText.SetLocale("capsule_open_me");
            willFlash = false;
            // willFlash is false here, so this always turns the parts on.
            SetState(!willFlash);
        }

        /// <summary>
        /// onFlashInComplete is invoked without a null check, so callers must pass one.
        /// </summary>
        public void Flash(Action onFlashInComplete)
        {
            willFlash = true;
            SetState(!willFlash);
            flash.Highlight(() =>
            {
                SetState(true);
                onFlashInComplete();
            });
        }

        private void SetState(bool isOn)
        {
            victoryCapsuleImage.enabled = isOn;
            openMeText.enabled = isOn;
            image.enabled = isOn;
        }
    }
}
