// Stand-in for RT-Voice's model types (plug-in): a voice (name, culture, gender, the espeak-ng voice that speaks it),
// the speech wrapper handed to the speaker's events, and the event delegates.
using UnityEngine;

namespace Crosstales.RTVoice.Model.Enum
{
	public enum Gender { MALE, FEMALE, UNKNOWN }
}

namespace Crosstales.RTVoice.Model
{
	public class Voice
	{
		public Voice(string name, string culture, Enum.Gender gender, string identifier)
		{
			Name = name; Culture = culture; Gender = gender; Identifier = identifier;
		}

		public string Name { get; }
		public string Culture { get; }
		public Enum.Gender Gender { get; }
		/// <summary>The espeak-ng voice, e.g. "en-us+f3".</summary>
		public string Identifier { get; }
	}
}

namespace Crosstales.RTVoice.Model.Wrapper
{
	/// <summary>One speech: its id, the generated clip and the source that plays it.</summary>
	public class SpeakWrapper
	{
		public string Uid = System.Guid.NewGuid().ToString();
		public AudioClip Clip;
		internal AudioSource Source;
		internal bool OwnSource;
	}
}

namespace Crosstales.RTVoice.Model.Event
{
	public delegate void VoicesReady();
	public delegate void SpeakEvent(Wrapper.SpeakWrapper wrapper);
}
