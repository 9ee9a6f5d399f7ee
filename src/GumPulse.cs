/*
 * Runs up to three independent idle animations on a UI element: a pulse of X and Y scale, a bob to
 * an offset position and back, and a rock about Z. After a one-frame or whole-second wait,
 * StartPulse caches the starting transform and asks the required GumTimer to call each enabled
 * effect's handler at a fixed period. Each handler clears its previous tween, which restores the
 * cached transform, and builds a fresh one. Scale and rotation tween the public Temp properties
 * and copy them into the transform in their update handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(GumTimer))]
public class GumPulse : MonoBehaviour {

    // Initialisation Configuration
    [SerializeField] public bool syncToUniversalTime = false;
    /// <summary>
    /// When set, the pulse treats (1,1,1) as the rest scale instead of the scale the element had at
    /// start.
    /// </summary>
    [SerializeField] private bool scaleOverride = false;
    [SerializeField] private float xOffset = 0f;

    // Cached Values
    private Vector3 initialScale;
    private Vector3 initialPosition;
    private Vector3 initialRotation;

    // Scale Configuration
    [Header("Scale Settings")]
    [Tooltip("Only used if the component is set to scale")]
    [SerializeField] public bool scaleEnabled = true;
    [SerializeField] private bool scaleOnStart = true;
    [SerializeField] private float targetScaleX = 1.1f;
    [SerializeField] private float targetScaleY = 1.15f;
    [SerializeField] private int scaleBeats = 2;
    /// <summary>
    /// Passed to GumTimer as the count argument for scale pulses, as totalMoves and totalRots are
    /// for their effects.
    /// </summary>
    [SerializeField] private int totalScales = -1;
    [SerializeField] private float xScaleDuration = 0.2f;
    [SerializeField] private float yScaleDuration = 0.25f;
    [SerializeField] private float interscaleDelay = 1f;

    // Movement Configuration
    [Space(10)]
    [Header("Movement Settings")]
    [Tooltip("Only used if the component is set to move")]
    [SerializeField] public bool moveEnabled = true;
    [SerializeField] private bool moveOnStart = true;
    [SerializeField] private float yOffset = 5f;
    [SerializeField] private int moveBeats = 2;
    [SerializeField] private int totalMoves = -1;
    [SerializeField] private float moveDuration = 0.25f;
    [SerializeField] private float intermoveDelay = 1f;

    // Rotate Configuration
    [Space(10)]
    [Header("Rotation Settings")]
    [Tooltip("Only used if the component is set to rotate")]
    [SerializeField] public bool rotateEnabled = false;
    [SerializeField] private bool rotateOnStart = true;
    [SerializeField] private int rotBeats = 2;
    [SerializeField] private int totalRots = -1;
    [SerializeField] private float rotDuration = 0.25f;
    [SerializeField] private float interrotDelay = 1f;
    [SerializeField] private float zRot = 0f;

    // Temp Tween variables
    public float scaleXTemp {get; set;}
    public float scaleYTemp {get; set;}
    public float rotTemp {get; set;}

    private GoTweenFlow scaleFlow;
    private GoTweenChain rotChain;
    private GoTween moveTween;

    private GumTimer gumTimer;

    // Total Times Counter Variables
    private int maxTime;

    private int remainingRotIterations;

    /// <summary>
    /// Marks that StartPulse has run Init, which lets OnEnable tell a re-enable apart from the
    /// first enable that comes before Start.
    /// </summary>
    private bool initialised;

    // Initialisation Methods
    private void Start() {
        StartCoroutine(StartPulse());
    }

    // Allows us to synchronise the pulse to the system clock
    public IEnumerator StartPulse() {
        if (syncToUniversalTime) {
            // Waits for the next whole second of Time.time so pulses started at different times
            // line up. At 3.4 s it waits 0.6 s, and at an exact whole second it waits 0.
            float TimeOffset = System.Math.Abs(Mathf.Ceil(Time.time) - Time.time);
            yield return new WaitForSeconds(TimeOffset);
        }
        else {
            yield return new WaitForEndOfFrame();
        }

        Init();

        if (scaleEnabled) {
            // One scale pulse lasts the longer axis duration times two legs per beat. With the
            // defaults that is 0.25 × 2 × 2 = 1 s, and the 1 s delay gives a 2 s period.
            float totalScaleTime = Mathf.Max(xScaleDuration, yScaleDuration) * scaleBeats * 2;
            gumTimer.StartTimerTween(totalScaleTime + interscaleDelay, totalScales, StartScaleHandler, scaleOnStart);
        }

        if (moveEnabled) {
            GoTween tween = gumTimer.StartTimerTween(moveDuration * moveBeats * 2 + intermoveDelay, totalMoves, StartMoveHandler, moveOnStart);
        }

        if (rotateEnabled) {
            // With the defaults the rotation period is 0.25 × 2 + 1 = 1.5 s.
            gumTimer.StartTimerTween(rotDuration * rotBeats + interrotDelay, totalRots, StartRotHandler, rotateOnStart);
        }
    }

    private void Init() {
        if (scaleOverride) initialScale = new Vector3(1,1,1);
        else  initialScale = transform.localScale;
        initialPosition = transform.localPosition;
        initialRotation = transform.localRotation.eulerAngles;
        initialised = true;

        gumTimer = gameObject.GetComponent<GumTimer>();
        
    }

    // Handlers

    private void StartScaleHandler(AbstractGoTween tween) {
        ClearScaleTween();
        StartScaleTween();
    }

    private void StartScaleTween() {
        // Reset on iterations
        scaleXTemp = initialScale.x;
        scaleYTemp = initialScale.y;

        scaleFlow = new GoTweenFlow();

        // Each beat is one PingPong out-and-back, hence scaleBeats*2 iterations. The shorter axis
        // is delayed by half the duration difference, so with the defaults X starts 0.025 s after
        // Y.
        GoTweenConfig xScaleConfig = new GoTweenConfig()
            .floatProp("scaleXTemp", targetScaleX)
            .setIterations(scaleBeats*2, GoLoopType.PingPong)
            .setDelay(Mathf.Max(yScaleDuration-xScaleDuration, 0)/2)
            .setEaseType(GoEaseType.QuadOut);

        
        GoTweenConfig yScaleConfig = new GoTweenConfig()
            .floatProp("scaleYTemp", targetScaleY)
            .setIterations(scaleBeats*2, GoLoopType.PingPong)
            .setDelay(Mathf.Max(xScaleDuration-yScaleDuration, 0)/2)
            .setEaseType(GoEaseType.QuadOut);

        scaleFlow.insert(0, Go.to(this, xScaleDuration, xScaleConfig));
        scaleFlow.insert(0, Go.to(this, yScaleDuration, yScaleConfig));

        scaleFlow.setOnUpdateHandler(OnScaleUpdate);
        scaleFlow.play();
    }

    public void OnScaleUpdate(AbstractGoTween tween) {
        // Keeps the current Z scale and writes both axis values together, since the two axis
        // tweens only change the Temp properties.
        transform.localScale = new Vector3(scaleXTemp, scaleYTemp, transform.localScale.z);
    }

    private void StartMoveHandler(AbstractGoTween tween) {
        ClearMoveTween();
        StartMoveTween();
    }

    private void StartMoveTween() {

        // The target is the cached start position plus xOffset and yOffset, so repeated cycles do
        // not drift from where the element began.
        GoTweenConfig moveConfig = new GoTweenConfig()
            .localPosition(new Vector3(initialPosition.x + xOffset, initialPosition.y + yOffset, initialPosition.z) )
            .setIterations(moveBeats * 2, GoLoopType.PingPong)
            .setEaseType(GoEaseType.QuadOut);

        moveTween = Go.to(transform, moveDuration, moveConfig);
    }
                         
    private void StartRotHandler(AbstractGoTween tween) {
        // Each timer tick restarts the rock count, and StartRotTween decrements it once per chain.
        // A count of 2 plays three chains (2, 1, then 0 with no completion handler), and a
        // negative count keeps chaining until cleared.
        remainingRotIterations = rotBeats;
        StartRot();
    }

    private void StartRot() {
        ClearRotTween();
        StartRotTween();
    }

    private void StartRotTween() {

        // Prepare the rot variable
        rotTemp = initialRotation.z;

        // Create a new tween chain
        rotChain = new GoTweenChain();

        // In clockwise
        GoTweenConfig rotInClockConfig = new GoTweenConfig()
            .floatProp("rotTemp", zRot)
            .setEaseType(GoEaseType.SineOut);
        
        // Back to 0
        GoTweenConfig rotInClock0Config = new GoTweenConfig()
            .floatProp("rotTemp", initialRotation.z)
            .setEaseType(GoEaseType.SineIn);

        // In anticlockwise
        GoTweenConfig rotInAntiConfig = new GoTweenConfig()
            .floatProp("rotTemp", -zRot)
            .setEaseType(GoEaseType.SineOut);
        rotInAntiConfig.loopType = GoLoopType.PingPong;

        // Finish at true 0
        GoTweenConfig rotInAnti0Config = new GoTweenConfig()
            .floatProp("rotTemp", initialRotation.z)
            .setEaseType(GoEaseType.QuadIn);
        rotInAnti0Config.loopType = GoLoopType.PingPong;

        // Four quarter-length segments go out to zRot, back to the start angle, out to -zRot and
        // back again, so one chain lasts rotDuration.
        rotChain.append(Go.to(this, rotDuration/4, rotInClockConfig));
        rotChain.append(Go.to(this, rotDuration/4, rotInClock0Config));
        rotChain.append(Go.to(this, rotDuration/4, rotInAntiConfig));
        rotChain.append(Go.to(this, rotDuration/4, rotInAnti0Config));
        rotChain.setOnUpdateHandler(OnRotUpdate);
        if (remainingRotIterations != 0) {
            rotChain.setOnCompleteHandler(OnRotChainCompleted);
            if (remainingRotIterations > 0) remainingRotIterations--;
        }
        rotChain.play();
    }

    public void OnRotUpdate(AbstractGoTween tween) {
        // Only Z comes from the tween; X and Y are kept from the current rotation.
        transform.localRotation = Quaternion.Euler(new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, rotTemp));
    }

    public void OnRotChainCompleted(AbstractGoTween tween) {
        StartRot();
    }

    /// <summary>
    /// Each Clear method also snaps its property back to the cached start value, so a new cycle or
    /// a disable starts from rest.
    /// </summary>
    private void ClearScaleTween() {
        if (scaleFlow != null) {
            scaleFlow.destroy();
            scaleFlow = null;
        }

        transform.localScale = initialScale;
    }

    private void ClearMoveTween() {
        if (moveTween != null) {
            moveTween.destroy();
            moveTween = null;
        }

        transform.localPosition = initialPosition;
    }

    private void ClearRotTween() {
        if (rotChain != null) {
            rotChain.destroy();
            rotChain = null;
        }

        transform.localRotation = Quaternion.Euler(initialRotation);
    }

    public void ClearAllTweensAndTimers() {

        // Clear Scale Tweens
        ClearScaleTween();

        // Clear Move Tweens
        ClearMoveTween();

        // Clear Rot Tweens
        if (rotateEnabled) ClearRotTween();

        // Clear the Device Timer Tweens
        if (gumTimer != null) gumTimer.ClearTimerTweens();
    }

    private void OnEnable() {
        // On the first enable Init has not run yet and Start launches the pulse instead; later
        // enables clear everything and restart it.
        if (initialised) {
            ClearAllTweensAndTimers();
            StartCoroutine(StartPulse());
        }
    }

    private void OnDisable() {
        if (initialised) {
            ClearAllTweensAndTimers();
        }
    }

    private void OnDestroy() {
        ClearAllTweensAndTimers();
    }
}
