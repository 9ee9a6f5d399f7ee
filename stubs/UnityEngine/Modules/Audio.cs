// Stand-in for UnityEngine's AudioClip (plain: a clip keeps its settings; nothing is heard).
namespace UnityEngine
{

	public partial class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 2;
		public int frequency { get; set; } = 44100;
		public bool LoadAudioData() => true;
		public bool UnloadAudioData() => true;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
	}
}
