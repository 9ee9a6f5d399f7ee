/*
 * Shows one rank star and builds its GoKit show and hide animations, which the caller runs. Both
 * animations end by raising OnAnimationFinished with the star as source, so the same handler
 * receives both. Awake makes the star transparent and turns off its effect object, which is also
 * the final state after the hide animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class RankStarIconView : MonoBehaviour
    {
        public delegate void AnimationFinishedEventHandler(RankStarIconView source);

        public event AnimationFinishedEventHandler OnAnimationFinished;

        [SerializeField]
        Image starFill;

        [SerializeField]
        GameObject starWonFX;

        void Awake()
        {
            HideStar();
        }

        public GoTweenChain BuildShowAnimation()
        {
            // The show sequence pops to 2.5x over 0.3 s with SineOut, then settles to 1x over 0.6
            // s with CubicOut; the particle burst starts at the peak of the pop.
            GoTween popTween = starFill.rectTransform.scaleTo(0.3f, new Vector3(2.5f, 2.5f, 1), false);
            popTween.easeType = GoEaseType.SineOut;
            popTween.setOnCompleteHandler(OnPopAnimComplete);

            GoTween animTween = starFill.rectTransform.scaleTo(0.6f, new Vector3(1.0f, 1.0f, 1), false);
            animTween.easeType = GoEaseType.CubicOut;

            GoTweenChain chain = new GoTweenChain();
            chain.append(popTween);
            chain.append(animTween);
            // On begin the fill is made opaque at scale 0, so the pop grows from nothing.
            chain.setOnBeginHandler(OnShowBegin);
            chain.setOnCompleteHandler(OnShowComplete);

            return chain;
        }

        public GoTween BuildHideAnimation()
        {
            // Shrinks to zero over one second, then hides the star and its effect.
            GoTween hideTween = starFill.rectTransform.scaleTo(1.0f, new Vector3(0f, 0f, 1), false);
            hideTween.setOnCompleteHandler(OnHideAnimComplete);
            return hideTween;
        }

        public void ShowStar(float scale)
        {
            starFill.color = new Color(starFill.color.r, starFill.color.g, starFill.color.b, 1);
            // Only the colour's alpha changes; r, g and b are kept.
            starFill.rectTransform.localScale = new Vector3(scale, scale, scale);
        }

        void OnShowBegin(AbstractGoTween tween)
        {
            ShowStar(0);
        }

        void OnShowComplete(AbstractGoTween tween)
        {
            // The finished tween is destroyed before listeners are told.
            tween.destroy();
            if (OnAnimationFinished != null)
                OnAnimationFinished(this);
        }

        void OnPopAnimComplete(AbstractGoTween tween)
        {
            starWonFX.SetActive(true);

            ParticleSystem ps = starWonFX.GetComponent<ParticleSystem>();
            // Clearing before Play restarts the burst from empty instead of adding to leftover
            // particles.
            ps.Clear();
            ps.Play();
        }

        void OnHideAnimComplete(AbstractGoTween tween)
        {
            tween.destroy();
            HideStar();

            if (OnAnimationFinished != null)
                OnAnimationFinished(this);
        }

        public void HideStar()
        {
            starFill.color = new Color(starFill.color.r, starFill.color.g, starFill.color.b, 0);
            starWonFX.SetActive(false);
        }
    }
}
