/*
 * Drives the material's spin and tunnel shader values from elapsed time, scaled unless unscaled
 * time is chosen.
 */
using UnityEngine;
using Pellabex.Utils;
namespace Pellabex.Quaneno
{
	[RequireComponent(typeof(Renderer))]
	public class VfxScrollingUVPolar : MonoBehaviour {
		[SerializeField]
		private Vector2 speed;
		[SerializeField]
		private bool useUnscaledTime;
		private Material material;
		
		private void Awake()
		{
			material = GetComponent<Renderer>().material;	
		}
		private void Update()
		{
			float time = (useUnscaledTime?Time.unscaledTime : Time.time);
			// The % 1 keeps each value below one, repeating every 1/speed seconds, e.g. every 2 s
			// at speed 0.5.
			material.SetFloat(ShaderPropertyIDs._SpinSpeedOffset, time * speed.x % 1f);
			material.SetFloat(ShaderPropertyIDs._TunnelSpeed, time * speed.y % 1f);
		}
	}
}
