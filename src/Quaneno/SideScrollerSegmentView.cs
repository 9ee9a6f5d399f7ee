/*
 * Exposes one serialized float, size, with a default value that can be set in the inspector.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Enjin;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Pellabex.Quaneno
{
	public class SideScrollerSegmentView : MonoBehaviour
	{	
		[SerializeField]
		public float size = 52.3089f;
	}
}
