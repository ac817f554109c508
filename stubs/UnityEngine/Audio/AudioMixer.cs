// Stand-in for UnityEngine.Audio.AudioMixer / AudioMixerGroup (engine): exposed parameters kept in a dictionary.
// Every mixer here is a blank placeholder (no mixer assets), so any parameter name is accepted (default 0 dB).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _params = new Dictionary<string, float>();

		internal AudioMixer() { }

		public bool SetFloat(string name, float value) { _params[name] = value; return true; }
		public bool GetFloat(string name, out float value) { value = _params.TryGetValue(name, out var v) ? v : 0f; return true; }
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup() { }
		public AudioMixer audioMixer { get; internal set; }
	}
}
