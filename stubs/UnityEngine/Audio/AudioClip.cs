// Stand-in for UnityEngine.AudioClip (engine): real float sample storage (interleaved), length from samples and
// frequency. The parameterless form is the serializer's blank placeholder: three silent seconds, mono, 44.1 kHz.
using System;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	public sealed class AudioClip : Object
	{
		float[] _data; // allocated on first use (placeholders stay silent and small)

		internal AudioClip() : this("", 3 * 44100, 1, 44100) { }
		AudioClip(string name, int lengthSamples, int channels, int frequency)
		{
			if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: lengthSamples, channels and frequency must be positive");
			this.name = name; samples = lengthSamples; this.channels = channels; this.frequency = frequency;
		}

		public int samples { get; }
		public int channels { get; }
		public int frequency { get; }
		public float length => samples / (float)frequency;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip(name, lengthSamples, channels, frequency);

		public bool GetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels, n = Math.Min(data.Length, samples * channels - start);
			if (n <= 0) return false;
			if (_data == null) Array.Clear(data, 0, n); else Array.Copy(_data, start, data, 0, n);
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels, n = Math.Min(data.Length, samples * channels - start);
			if (n <= 0) return false;
			_data ??= new float[samples * channels];
			Array.Copy(data, 0, _data, start, n);
			return true;
		}
	}
}
