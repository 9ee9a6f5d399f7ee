using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Since we are using HumanBodyBones for our character models,
	/// we replace this enums with it that they could support each other.
	/// DEPRECATED.
	/// </summary>

	[System.Obsolete("Using HumanBodyBones enum instead")]
	public enum FighterBodyPart
	{
		/// <summary>
		/// The whole enum is marked Obsolete, so every use triggers a compiler warning.
		/// </summary>
		None,
		LeftIndexFinger,
		RightIndexFinger,
		LeftFoot,
		RightFoot,
		Head
	}
}
