// Stand-in for RT-Voice's voice back end (plug-in; on Linux it drives eSpeak): runs Debian's espeak-ng to list its
// voices and to write speech to a WAV file (22050 Hz, 16-bit mono). Each espeak-ng language gives a male voice and a
// female one (its "+f3" variant); cultures are the language tags with the region upper-cased (en-us -> en-US).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;

namespace Crosstales.RTVoice.Tool
{
	public static class ESpeak
	{
		public const int SampleRate = 22050;
		static List<Voice> voices;

		public static List<Voice> Voices => voices ??= LoadVoices();

		static List<Voice> LoadVoices()
		{
			var list = new List<Voice>();
			try
			{
				var psi = new ProcessStartInfo("espeak-ng", "--voices") { RedirectStandardOutput = true, UseShellExecute = false };
				using var p = Process.Start(psi);
				foreach (var line in p.StandardOutput.ReadToEnd().Split('\n').Skip(1))
				{
					var cols = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (cols.Length < 4) continue;
					string id = cols[1], name = cols[3].Replace('_', ' '), culture = Util.Helper.Culture(id);
					list.Add(new Voice(name, culture, Gender.MALE, id));
					list.Add(new Voice(name + " female", culture, Gender.FEMALE, id + "+f3"));
				}
				p.WaitForExit();
			}
			catch (Exception e) { UnityEngine.Debug.LogError("espeak-ng could not list its voices: " + e.Message); }
			return list;
		}

		/// <summary>Speaks text into a WAV file; rate, pitch and volume are factors of espeak-ng's defaults (1 = normal).</summary>
		public static bool Write(string text, Voice voice, float rate, float pitch, float volume, string wavPath)
		{
			var psi = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true, UseShellExecute = false };
			if (voice != null) { psi.ArgumentList.Add("-v"); psi.ArgumentList.Add(voice.Identifier); }
			foreach (var a in new[] { "-s", ((int)(175 * rate)).ToString(), "-p", ((int)Math.Clamp(50 * pitch, 0, 99)).ToString(),
				"-a", ((int)Math.Clamp(100 * volume, 0, 200)).ToString(), "-w", wavPath, "--stdin" }) psi.ArgumentList.Add(a);
			try
			{
				using var p = Process.Start(psi);
				p.StandardInput.Write(text ?? "");
				p.StandardInput.Close();
				p.WaitForExit();
				return p.ExitCode == 0 && System.IO.File.Exists(wavPath);
			}
			catch (Exception e) { UnityEngine.Debug.LogError("espeak-ng failed: " + e.Message); return false; }
		}
	}
}

namespace Crosstales.RTVoice.Util
{
	public static class Helper
	{
		/// <summary>espeak-ng language tag to culture: language, then a 2-letter or numeric region upper-cased.</summary>
		public static string Culture(string tag)
		{
			var parts = tag.Split('-');
			return parts.Length > 1 && (parts[1].Length == 2 || parts[1].All(char.IsDigit)) ? parts[0] + "-" + parts[1].ToUpperInvariant() : parts[0];
		}

		/// <summary>The voices of a culture ("" = all); if none, those of the same language.</summary>
		public static List<Voice> ForCulture(IEnumerable<Voice> voices, string culture)
		{
			if (string.IsNullOrEmpty(culture)) return voices.ToList();
			culture = culture.Replace('_', '-');
			var exact = voices.Where(v => string.Equals(v.Culture, culture, StringComparison.OrdinalIgnoreCase)).ToList();
			string lang = culture.Split('-')[0];
			return exact.Count > 0 ? exact : voices.Where(v => string.Equals(v.Culture.Split('-')[0], lang, StringComparison.OrdinalIgnoreCase)).ToList();
		}
	}
}
