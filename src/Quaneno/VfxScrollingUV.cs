/*
 * Scrolls the renderer's main texture offset over time and passes a serialized angle to its
 * material every frame.
 */
using UnityEngine;
using Pellabex.Utils;
namespace Pellabex.Quaneno
{
	[RequireComponent(typeof(Renderer))]
	public class VfxScrollingUV : MonoBehaviour {
		[SerializeField]
		private Vector2 scrollSpeed;
		[Range(0f, Mathf.PI*2f)][SerializeField]
		private float angle;
		[SerializeField]
		private bool useUnscaledTime;
		private Material material;
		
		private void Awake()
		{
			material = GetComponent<Renderer>().material;	
		}
		private void Update()
		{
			material.SetFloat(ShaderPropertyIDs._Angle, angle);
			float time = (useUnscaledTime?Time.unscaledTime : Time.time);
			// Modulo wraps each offset into (-1, 1): at time 2.5 and speed 0.6, 1.5 % 1 gives 0.5.
			material.mainTextureOffset = new Vector2(time * scrollSpeed.x % 1f, time * scrollSpeed.y % 1f);
		}
	}
}
