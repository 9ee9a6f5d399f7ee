/*
 * Lets Go tweens animate an Image's fillAmount. fillTo and fillFrom wrap a new FillTweenProperty
 * in a fresh GoTweenConfig. The tween then prepares the property and ticks it with elapsed time to
 * write the eased fill.
 */
using UnityEngine.UI;

namespace Pellabex.Extensions
{
	public static class ImageExtensions
	{
		public static GoTween fillTo(this Image self, float duration, float endValue, bool isRelative = false)
		{
			GoTweenConfig tweenConfig = new GoTweenConfig();
			tweenConfig.tweenProperties.Add(new FillTweenProperty(endValue, isRelative));

			return Go.to(self, duration, tweenConfig);
		}

		public static GoTween fillFrom(this Image self, float duration, float endValue, bool isRelative = false)
		{
			GoTweenConfig tweenConfig = new GoTweenConfig();
			tweenConfig.tweenProperties.Add(new FillTweenProperty(endValue, isRelative));

			return Go.from(self, duration, tweenConfig);
		}
	}

	/// <summary>
	/// tweens the Image.fill property
	/// </summary>
	public class FillTweenProperty : AbstractTweenProperty
	{
		protected Image _target;
		/// <summary>
		/// Held separately because prepareForUse overwrites _endValue when the tween runs
		/// backwards.
		/// </summary>
		protected float _originalEndValue;
		protected float _startValue;
		protected float _endValue;
		protected float _diffValue;

		public FillTweenProperty(float endValue, bool isRelative = false) : base(isRelative)
		{
			_originalEndValue = endValue;
		}


		public override bool validateTarget(object target)
		{
			return target is Image;
		}


		public override void tick(float totalElapsedTime)
		{
			float newFill = _easeFunction(totalElapsedTime, _startValue, _diffValue, _ownerTween.duration);
			_target.fillAmount = newFill;
		}


		public override void prepareForUse()
		{
			_target = _ownerTween.target as Image;

			_endValue = _originalEndValue;

			if (_ownerTween.isFrom)
			{
				_startValue = _endValue;
				// A from-tween swaps the ends. With fillAmount 1 and endValue 0, start is 0, end
				// is 1 and change is 1, so the image fills up from empty.
				_endValue = _target.fillAmount;
			}
			else
			{
				_startValue = _target.fillAmount;
			}

			// Only to-tweens treat endValue as an offset. For from-tweens isRelative has no effect
			// and the change is end minus start.
			if (_isRelative && !_ownerTween.isFrom)
				_diffValue = _endValue;
			else
				_diffValue = _endValue - _startValue;
		}
	}
}
