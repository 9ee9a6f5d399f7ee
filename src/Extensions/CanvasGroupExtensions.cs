/*
 * Lets Go tweens animate a CanvasGroup's alpha. alphaTo and alphaFrom put a new AlphaTweenProperty
 * into a fresh GoTweenConfig and start it. The tween prepares the property once, then calls tick
 * with elapsed time to write the eased alpha.
 */
using UnityEngine;

namespace Pellabex.Extensions
{
	public static class CanvasGroupExtensions
	{
		public static GoTween alphaTo(this CanvasGroup self, float duration, float endValue, bool isRelative = false)
		{
			GoTweenConfig tweenConfig = new GoTweenConfig();
			tweenConfig.tweenProperties.Add(new AlphaTweenProperty(endValue, isRelative));

			return Go.to(self, duration, tweenConfig);
		}

		public static GoTween alphaFrom(this CanvasGroup self, float duration, float endValue, bool isRelative = false)
		{
			GoTweenConfig tweenConfig = new GoTweenConfig();
			tweenConfig.tweenProperties.Add(new AlphaTweenProperty(endValue, isRelative));

			return Go.from(self, duration, tweenConfig);
		}
	}

	/// <summary>
	/// tweens the CanvasGroup.alpha property
	/// </summary>
	public class AlphaTweenProperty : AbstractTweenProperty
	{
		protected CanvasGroup _target;
		/// <summary>
		/// Kept apart from _endValue because prepareForUse overwrites _endValue on from-tweens.
		/// </summary>
		protected float _originalEndValue;
		protected float _startValue;
		protected float _endValue;
		protected float _diffValue;

		public AlphaTweenProperty(float endValue, bool isRelative = false) : base(isRelative)
		{
			_originalEndValue = endValue;
		}


		public override bool validateTarget(object target)
		{
			return target is CanvasGroup;
		}


		public override void tick(float totalElapsedTime)
		{
			// Relies on _target, _startValue and _diffValue, which are set in prepareForUse.
			float newAlpha = _easeFunction(totalElapsedTime, _startValue, _diffValue, _ownerTween.duration);
			_target.alpha = newAlpha;
		}


		public override void prepareForUse()
		{
			_target = _ownerTween.target as CanvasGroup;

			_endValue = _originalEndValue;

			if (_ownerTween.isFrom)
			{
				_startValue = _endValue;
				_endValue = _target.alpha;
			}
			else
			{
				_startValue = _target.alpha;
			}

			// Relative applies only to to-tweens. With alpha 0.2 and endValue 0.5, a relative
			// tween has change 0.5 and ends at 0.7; a non-relative one has change 0.3 and ends at
			// 0.5.
			if (_isRelative && !_ownerTween.isFrom)
				_diffValue = _endValue;
			else
				_diffValue = _endValue - _startValue;
		}
	}
}
