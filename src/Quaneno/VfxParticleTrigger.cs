/*
 * Starts every particle system on this object and its children each time the serialized emit flag
 * turns from off to on, in edit mode too.
 */
using UnityEngine;
namespace Pellabex.Quaneno
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(ParticleSystem))]
	public class VfxParticleTrigger : MonoBehaviour
	{
		private ParticleSystem[] particleSystems;
		
		[SerializeField]
		private bool emit;
		/// <summary>
		/// Stays set while emit holds, so playback fires once per rising edge.
		/// </summary>
		private bool hasEmitted;
		
		void Start()
		{
			particleSystems = GetComponentsInChildren<ParticleSystem>();
		}
		
		void Update()
		{
			if(emit && !hasEmitted)
			{
				hasEmitted = true;
				Animation_Start();	
			}
			if(!emit)
				hasEmitted = false;
		}
		
		public void Animation_Start()
		{
			for(int i=0; i<particleSystems.Length; i++)
			{
				// False plays only this entry, since children are already in the array.
				particleSystems[i].Play(false);
			}
		}
		
		public void Animation_Stop()
		{
			for(int i=0; i<particleSystems.Length; i++)
			{
				particleSystems[i].Stop(false);
			}
		}
	}
}
