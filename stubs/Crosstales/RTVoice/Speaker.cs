// Stand-in for Crosstales.RTVoice.Speaker (RT-Voice plug-in): speech is written by espeak-ng (Tool.ESpeak) to a WAV
// file and read into an AudioClip with its real samples; a spoken clip plays on an AudioSource, so isSpeaking lasts
// the speech's real length on the engine's time. Events fire from Update, on the engine loop, as the plug-in does.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Crosstales.RTVoice.Model.Event;
using Crosstales.RTVoice.Model.Wrapper;
using Crosstales.RTVoice.Tool;
using UnityEngine;

namespace Crosstales.RTVoice
{
	public delegate void AudioClipGenerated(AudioClip clip);

	public class Speaker : Common.Util.Singleton<Speaker>
	{
		public event VoicesReady OnVoicesReady;
		public event SpeakEvent OnSpeakAudioGenerationComplete;
		public event SpeakEvent OnSpeakComplete;

		readonly List<SpeakWrapper> generated = new List<SpeakWrapper>(), speaking = new List<SpeakWrapper>();

		public List<Voice> Voices => ESpeak.Voices;
		public bool isSpeaking => speaking.Count > 0;

		public Voice VoiceForName(string name) => Voices.FirstOrDefault(v => string.Equals(v.Name, name, System.StringComparison.OrdinalIgnoreCase));
		public List<Voice> VoicesForCulture(string culture) => Util.Helper.ForCulture(Voices, culture);

		/// <summary>The index-th voice of that gender (UNKNOWN = any) for the culture, or null.</summary>
		public Voice VoiceForGender(Gender gender, string culture = "", int index = 0)
		{
			var list = VoicesForCulture(culture).Where(v => gender == Gender.UNKNOWN || v.Gender == gender).ToList();
			return list.Count == 0 ? null : list[Mathf.Clamp(index, 0, list.Count - 1)];
		}

		public string SpeakNative(string text, Voice voice = null, float rate = 1f, float pitch = 1f, float volume = 1f)
			=> Speak(text, null, voice, true, rate, pitch, volume);

		/// <summary>Generates the speech (OnSpeakAudioGenerationComplete follows); plays it on source (or an own one) if speakImmediately.</summary>
		public string Speak(string text, AudioSource source = null, Voice voice = null, bool speakImmediately = true, float rate = 1f, float pitch = 1f, float volume = 1f)
		{
			var w = new SpeakWrapper();
			string path = Path.Combine(Path.GetTempPath(), "rtvoice-" + w.Uid + ".wav");
			if (ESpeak.Write(text, voice, rate, pitch, volume, path)) w.Clip = WavFile.Read(path);
			File.Delete(path);
			generated.Add(w);
			if (!speakImmediately) return w.Uid;
			if (w.Clip != null)
			{
				if (source == null) { source = gameObject.AddComponent<AudioSource>(); w.OwnSource = true; }
				w.Source = source;
				source.clip = w.Clip;
				source.Play();
			}
			speaking.Add(w);
			return w.Uid;
		}

		/// <summary>Writes the speech to outputFile + ".wav".</summary>
		public string Generate(string text, string outputFile, Voice voice = null, float rate = 1f, float pitch = 1f, float volume = 1f, bool forceSSML = true)
		{
			if (!ESpeak.Write(text, voice, rate, pitch, volume, outputFile + ".wav")) Debug.LogError("Could not generate " + outputFile + ".wav");
			return System.Guid.NewGuid().ToString();
		}

		public void Silence()
		{
			foreach (var w in speaking.ToList())
			{
				if (w.Source != null) w.Source.Stop();
				Complete(w);
			}
		}

		void Complete(SpeakWrapper w)
		{
			speaking.Remove(w);
			if (w.OwnSource && w.Source != null) Destroy(w.Source);
			OnSpeakComplete?.Invoke(w);
		}

		void Start() => OnVoicesReady?.Invoke();

		void Update()
		{
			foreach (var w in generated.ToList()) { generated.Remove(w); OnSpeakAudioGenerationComplete?.Invoke(w); }
			foreach (var w in speaking.Where(w => w.Source == null || !w.Source.isPlaying).ToList()) Complete(w);
		}
	}
}
