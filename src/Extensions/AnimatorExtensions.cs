using UnityEngine;

namespace Pellabex.Extensions
{
	public static class AnimatorExtensions
	{
		/// <summary>
		/// Fighter controllers mirror their clips through the "Mirror" parameter.
		/// </summary>
		public static void Mirror(this Animator self, bool mirror)
		{
			self.SetBool("Mirror", mirror);
		}
	}
}
