/*
 * A CloseShot subtype with no members, so it frames exactly like CloseShot.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class ApproachShot : CloseShot
	{
	}
}
