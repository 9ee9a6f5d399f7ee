using UnityEngine;

/// <summary>
/// Bounces the panel open from 0.8 scale every time it is enabled.
/// </summary>
public class GumPanel : MonoBehaviour {

    // Animation Configuration
    private float animDuration = 0.5f;
    private float startScale = 0.8f;
    private float smallAnimScale = 0.93f;
    private float maxAnimScale = 1.02f;
    private float decay = 0.2f;
    private int bounceNumber = 5;

    // Private declarations
    private RectTransform rectTransform;
    private GoTweenChain sizeTweenChain;

    private void OnEnable() {
        // Runs on every enable, so each show replays the bounce.
        rectTransform = gameObject.GetComponent<RectTransform>();
        TweenToScale();
    }
    private void TweenToScale() {

        // Five steps of animDuration / bounceNumber = 0.1 s each, through scales 1.02, 0.986,
        // 1.004, 0.9972 and 1; each later overshoot is shrunk by decay.
        transform.localScale = new Vector2(startScale, startScale);

        //Create a new Tween Chain
        sizeTweenChain = new GoTweenChain();

        // First, open out to a bigger size
        sizeTweenChain.append(Go.to(rectTransform,
            animDuration/bounceNumber, new GoTweenConfig()
            .scale(maxAnimScale)
            .setEaseType(GoEaseType.SineOut)));

        // Then shrink slightly
        sizeTweenChain.append(Go.to(rectTransform,
            animDuration/bounceNumber, new GoTweenConfig()
            .scale(1 - (1-smallAnimScale)*decay)
            .setEaseType(GoEaseType.SineInOut)));

        // Then expand slightly.
        sizeTweenChain.append(Go.to(rectTransform,
            animDuration/bounceNumber, new GoTweenConfig()
            .scale(1 + (maxAnimScale-1)*decay)
            .setEaseType(GoEaseType.SineInOut)));

        // Then shrink a little further, but slightly bigger than the small anim
        sizeTweenChain.append(Go.to(rectTransform,
            animDuration/bounceNumber, new GoTweenConfig()
            .scale(1 - (1-smallAnimScale)*decay*decay)
            .setEaseType(GoEaseType.SineInOut)));

        // Then go back to normal
        sizeTweenChain.append(Go.to(rectTransform,
            animDuration/bounceNumber, new GoTweenConfig()
                .scale(1)
                .setEaseType(GoEaseType.SineOut)));

       // Set tween complete method
        sizeTweenChain.setOnCompleteHandler(ClearTween);
       
        // Play the Tween Chain
        sizeTweenChain.play();
    }

    // Panel Tween Control Methods
    private void ClearTween(AbstractGoTween tween = null) {
        // The tween parameter lets this serve as GoKit's completion handler; other callers pass
        // nothing.
        if (sizeTweenChain != null) {
            sizeTweenChain.destroy();
            sizeTweenChain = null;
        }
    }

    private void OnDisable() {
        // Stopping the chain here means the next enable starts from 0.8 with no leftover tween.
        ClearTween();
    }

    private void OnDestroy() {
        ClearTween();
    }
}
