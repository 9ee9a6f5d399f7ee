/*
 * Keeps per-channel sound state in memory: the volume, the pitch and the name of the clip last
 * started on each channel. Init fills the volume and pitch of every channel and then raises
 * OnInit, so subscribers must attach before Init runs. Audio events are only logged, and only
 * while events are enabled and LogEnabled is true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Audio
{
	/// <summary>
	/// The game's sound front: named audio events, background music and per-channel volume and
	/// pitch (volumes kept in PlayerPrefs). Plain: no sound is played here, the state is kept and
	/// events are logged when enabled.
	/// </summary>
	public static class AudioManager
	{
		public delegate void OnInitEventHandler();
		public static event OnInitEventHandler OnInit;

		private const string VOLUME_PREF = "audio_channel_volume:";

		private static readonly Dictionary<AudioChannelType, float> volumes = new Dictionary<AudioChannelType, float>();
		private static readonly Dictionary<AudioChannelType, float> pitches = new Dictionary<AudioChannelType, float>();
		private static readonly Dictionary<AudioChannelType, string> playing = new Dictionary<AudioChannelType, string>();
		private static bool eventsEnabled = true;

		public static bool LogEnabled { get; set; }

		/// <summary>
		/// Restores the saved channel volumes, then raises OnInit.
		/// </summary>
		public static void Init()
		{
			foreach (AudioChannelType channel in System.Enum.GetValues(typeof(AudioChannelType)))
			{
				// The key is the prefix plus the enum's name. A channel with no saved value starts
				// at volume 1.
				volumes[channel] = PlayerPrefs.GetFloat(VOLUME_PREF + channel, 1f);
				pitches[channel] = 1f;
			}
			if (OnInit != null)
			{
				OnInit();
			}
		}

		public static void InitClipCache()
		{
		}

		public static void TriggerAudioEvent(string audioEvent, string parameter = "")
		{
			if (eventsEnabled && LogEnabled)
			{
				Debug.Log(string.Format("AudioManager.TriggerAudioEvent {0} {1}", audioEvent, parameter));
			}
		}

		public static void EnableEvents() { eventsEnabled = true; }
		public static void DisableEvents() { eventsEnabled = false; }

		public static void PlayBackgroundMusic(string clip, int channel)
		{
			// The int is cast to the channel enum. A later call on the same channel replaces the
			// stored clip name.
			playing[(AudioChannelType)channel] = clip;
		}

		public static void PlayEffectSound(string clip, bool oneShot)
		{
			// Effect sounds go through TriggerAudioEvent, so the same two switches decide whether
			// they are logged.
			TriggerAudioEvent(clip);
		}

		public static void StopAudioChannel(AudioChannelType channel)
		{
			playing.Remove(channel);
		}

		public static float GetAudioChannelVolume(AudioChannelType channel)
		{
			float volume;
			// Before Init, the volume is 1 for every channel.
			return volumes.TryGetValue(channel, out volume) ? volume : 1f;
		}

		public static void SetAudioChannelVolume(AudioChannelType channel, float volume)
		{
			// Changes only the in-memory value; SetAudioChannelVolumePlayerPref must also be
			// called for the value to survive a restart.
			volumes[channel] = volume;
		}

		public static void SetAudioChannelVolumePlayerPref(AudioChannelType channel, float volume)
		{
			PlayerPrefs.SetFloat(VOLUME_PREF + channel, volume);
			PlayerPrefs.Save();
		}

		public static void SetAudioChannelPitch(AudioChannelType channel, float pitch)
		{
			pitches[channel] = pitch;
		}
	}
}
