/*
 * Serializable audio data. QuanenoAudioModel keeps two lists: group maps, which tie a group path
 * to event map ids held as text, and event maps, which carry an event's name, property, caching
 * flag, asset text and playback settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno.Admin
{
	[global::System.Serializable]
	public class AudioGroupMap
	{
		public string groupPath = string.Empty;
		public string eventMapIds = string.Empty;
	}

	[global::System.Serializable]
	public class AudioEventMap
	{
		public bool unfolded = true;
		public string id = string.Empty;
		public string eventName = string.Empty;
		public string eventProperty = string.Empty;
		public bool cache = true;

		/// <summary>
		/// Volume, pitch, pan and delay all start at 0, and the random values come as min and max
		/// pairs.
		/// </summary>
		public float volume = 0.0f;
		
		public float minRandomVolume = 0.0f;
		
		public float maxRandomVolume = 0.0f;
		
		public float minPitch = 0.0f;
		
		public float maxPitch = 0.0f;
		
		public float minPan = 0.0f;
		
		public float maxPan = 0.0f;
		
		public float minDelay = 0.0f;
		
		public float maxDelay = 0.0f;
		public string assets = string.Empty;
	}

	[global::System.Serializable]
	public class QuanenoAudioModel : ScriptableObject
	{
		public List<AudioGroupMap> groupMaps = new List<AudioGroupMap>();
		public List<AudioEventMap> eventMaps = new List<AudioEventMap>();
	}
}
