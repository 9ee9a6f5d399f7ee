/*
 * Move event naming a vfx with its bone, offset, rotation, scale and space.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventVfx : MoveEvent
	{
		public string vfxId;
		public bool worldSpace;
		public HumanBodyBones bone;
		public Vector3 positionOffset;
		public Vector3 worldRotation;
		public Vector3 worldScale;
	}
}
