using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Ground marker of a falling mortar shell: it follows the shell on the floor and goes back to
	/// the pool with it.
	/// </summary>
	public class MortarTargetView : ProjectileView
	{
		protected override void UpdateGameObject()
		{
			base.UpdateGameObject();
			targetPosition.y = 0f;
		}
	}
}
