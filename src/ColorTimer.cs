/*
 * Shows a tactic's energy as a ring: the fill follows energy over maxTime, both graphics blend
 * colors between descending thresholds, and the object pulses in scale while the tactic burns.
 * Initialise and SetMaxTime set the tactic and scale, and Start then pads the color list and, only
 * if a tactic is set, starts a repeating GumTimer whose callback is Pulse. UpdateAll feeds energy
 * into UpdateTimer, which sets fill and color. SetDisabledStatus grays both graphics and stops
 * pulsing until re-enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Quaneno.Enjin;


[RequireComponent (typeof(GumTimer))]
public class ColorTimer : MonoBehaviour {
    [SerializeField] private Image fillGraphic;
    [SerializeField] private Image ringGraphic;
    [SerializeField] private List<Color> colorChangeTargetColors;

    /// <summary>
    /// Thresholds run from full to empty; entry i pairs with colorChangeTargetColors[i], and
    /// SetColorListLengths appends 0 as the final bound.
    /// </summary>
    [SerializeField] private List<float> colorChangeProportions = new List<float>()
    {
        1f,
        0.875f,
        0.75f,
        0.5f,
        0.25f,
        0.125f
    };
    [SerializeField] private float targetScale = 1.2f;
    [SerializeField] private int pulseBeats = 2; //number of scale tweens per initial burst
    [SerializeField] private int totalPulses = -1;
    [SerializeField] private float scaleDuration = .5f;
    [SerializeField] private float interscaleDelay = 1f;

    private GoTween scaleTween;
    private float targetValue = 1f;
    private Color defaultColor = Color.gray;
    private GumTimer gumTimer;
    private Tactic tactic;
    private int maxTime;
    private int virtualEnergy;
    private bool disabled;

    private void Start() {
        SetColorListLengths();

        if (tactic != null) {
            StartTimer();
        }
    }

    public void SetMaxTime(int max) {
        this.maxTime = max;
    }

    private void StartTimer() {
        gumTimer = gameObject.GetComponent<GumTimer>();
        // One cycle spans the ping-pong scale tween plus a pause; with defaults 0.5 * 2 * 2 + 1
        // gives 3 seconds between Pulse calls.
        gumTimer.StartTimerTween(scaleDuration * pulseBeats * 2 + interscaleDelay, totalPulses, Pulse, true);
    }

    private void SetColorListLengths() {
        // Start runs this once; each call would append another 0 bound.
        colorChangeProportions.Add(0);

        // Missing colors are padded with gray so every threshold, including the appended 0, has a
        // color.
        while(colorChangeTargetColors.Count < colorChangeProportions.Count) {
            colorChangeTargetColors.Add(defaultColor);
        }
    }

    private void Pulse(AbstractGoTween tween) {
        // Clearing first keeps at most one scale tween alive per cycle.
        ClearScaleTween();
        if (tactic.Burning && !disabled) {
            StartScaleTween();
        }
    }

    private void StartScaleTween() {
        GoTweenConfig tweenConfig = new GoTweenConfig();
        tweenConfig.scale(targetScale);
        tweenConfig.setIterations(pulseBeats * 2); //2 is required for self return
        tweenConfig.loopType = GoLoopType.PingPong;
        tweenConfig.setEaseType(GoEaseType.QuadOut);

        scaleTween = Go.to(transform, scaleDuration, tweenConfig);
    }

    public void UpdateTimer(float value) {
        // maxTime must be set before this runs, as it is the divisor of the fill fraction.
        targetValue = value / maxTime;
        fillGraphic.fillAmount = targetValue;

        SetTimerColors();
    }

    private void SetTimerColors() {
        // A disabled timer keeps the default gray set by SetDisabledStatus.
        if (disabled) {
            return;
        }
        for (int i = 0; i < colorChangeProportions.Count - 1; i++) {
            // For targetValue 0.6, index 2 matches the band (0.75, 0.5], so proportion is (0.6 -
            // 0.5) / 0.25 = 0.4 and colors 3 and 2 are blended; a value of 0 or above 1 matches no
            // band and leaves colors as they were.
            if (targetValue <= colorChangeProportions[i] && targetValue > colorChangeProportions[i+1]) {
                float proportion = (targetValue - colorChangeProportions[i+1]) / (colorChangeProportions[i] - colorChangeProportions[i+1]);
                Color targetColor = (Color) GumUtil.GetProportionalColor(colorChangeTargetColors[i+1], colorChangeTargetColors[i], proportion);
                fillGraphic.color = targetColor;
                ringGraphic.color = targetColor;
            }
        }
    }

    void ClearScaleTween() {
        if(scaleTween != null) {
            // Nulling after destroy lets ClearScaleTween be called repeatedly.
            scaleTween.destroy();
            scaleTween = null;
        }
    }

    public void FinalizeAll() {
        ClearScaleTween();
    }

    public void Initialise(Tactic tactic, int i) {
        this.tactic = tactic;

        if (tactic != null) {
            // The countdown starts from the full energy cost.
            virtualEnergy = tactic.EnergyCost;
        } else {
            virtualEnergy = 0;
        }
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A disabled tactic's ring turns gray and stops pulsing until it is enabled again.
    /// </summary>
    public void SetDisabledStatus(bool disabled) {
        this.disabled = disabled;
        if (disabled) {
            ClearScaleTween();
            fillGraphic.color = defaultColor;
            ringGraphic.color = defaultColor;
        } else {
            SetTimerColors();
        }
    }

    public void UpdateAll(bool predictive) {
        // Predictive calls skip resyncing, so virtualEnergy keeps counting down from its previous
        // value.
        if (!predictive && tactic != null) {
            virtualEnergy = tactic.Energy;   
        }

        if (tactic != null) {
            // A zero-cost tactic passes 1 in place of its energy.
            UpdateTimer(tactic.EnergyCost == 0 ? 1 : virtualEnergy);
        }

        // Each call while burning lowers the value by one, so repeated predictive calls show the
        // ring draining ahead of the real energy.
        if (virtualEnergy > 0&& tactic.Burning) {
            virtualEnergy--;
        }
    }
}
