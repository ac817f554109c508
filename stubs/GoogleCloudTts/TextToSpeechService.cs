// Stand-in for the Google Cloud Text-to-Speech REST service (texttospeech.googleapis.com, v1), answered in process
// through WebHosts: POST text:synthesize speaks input.text with espeak-ng (voice.name per language "<code>-Standard-C,
// -E, ..." the female and "-D, -F, ..." the male espeak-ng voices) and answers {"audioContent": base64} as LINEAR16
// (16-bit mono WAV with its 44-byte header) at audioConfig.sampleRateHertz (else 22050). Errors come in the service's
// JSON error form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Crosstales.RTVoice.Tool;
using UnityEngine.Networking;

namespace GoogleCloudTts
{
	static class TextToSpeechService
	{
		static List<(string name, Voice voice)> catalogue;

		[ModuleInitializer]
		internal static void Register() => WebHosts.Register("texttospeech.googleapis.com", Handle);

		static List<(string name, Voice voice)> Catalogue => catalogue ??= ESpeak.Voices.GroupBy(v => v.Culture).SelectMany(g =>
			g.Where(v => v.Gender == Gender.FEMALE).Select((v, i) => (g.Key + "-Standard-" + (char)('C' + 2 * i), v))
			.Concat(g.Where(v => v.Gender == Gender.MALE).Select((v, i) => (g.Key + "-Standard-" + (char)('D' + 2 * i), v)))).ToList();

		/// <summary>
		/// Requests need no API key or OAuth token here, while the real service rejects
		/// unauthenticated calls.
		/// </summary>
		static WebResponseData Handle(WebRequestData req)
		{
			var uri = new Uri(req.Url);
			try
			{
				if (req.Method == "POST" && uri.AbsolutePath == "/v1/text:synthesize") return Synthesize(JsonNode.Parse(req.Body ?? Array.Empty<byte>()));
				return Error(404, "NOT_FOUND", "Method not found.");
			}
			catch (JsonException e) { return Error(400, "INVALID_ARGUMENT", "Invalid JSON payload received. " + e.Message); }
		}

		static WebResponseData Synthesize(JsonNode body)
		{
			string text = (string)body?["input"]?["text"], name = (string)body?["voice"]?["name"], lang = (string)body?["voice"]?["languageCode"];
			string gender = (string)body?["voice"]?["ssmlGender"], encoding = (string)body?["audioConfig"]?["audioEncoding"];
			int rate = (int)(body?["audioConfig"]?["sampleRateHertz"]?.GetValue<double>() ?? 0);
			if (string.IsNullOrEmpty(text)) return Error(400, "INVALID_ARGUMENT", "Either `input.text` or `input.ssml` needs to be set.");
			// Only LINEAR16 output is produced and only input.text is read, whereas the real
			// service also takes input.ssml and encodings such as MP3 and OGG_OPUS.
			if (encoding != "LINEAR16") return Error(400, "INVALID_ARGUMENT", "Unsupported audio encoding: " + encoding);
			if (string.IsNullOrEmpty(lang)) return Error(400, "INVALID_ARGUMENT", "Voice language code is required.");
			Voice voice;
			if (!string.IsNullOrEmpty(name))
			{
				voice = Catalogue.FirstOrDefault(c => c.name == name).voice;
				if (voice == null) return Error(400, "INVALID_ARGUMENT", $"Voice '{name}' does not exist. Is it misspelled?");
			}
			else
			{
				var list = Crosstales.RTVoice.Util.Helper.ForCulture(ESpeak.Voices, lang);
				voice = list.FirstOrDefault(v => v.Gender.ToString() == gender) ?? list.FirstOrDefault();
				if (voice == null) return Error(400, "INVALID_ARGUMENT", $"Language code '{lang}' is not supported.");
			}
			string path = Path.Combine(Path.GetTempPath(), "gtts-" + Guid.NewGuid() + ".wav");
			// Rate, pitch and volume are fixed at 1, so audioConfig.speakingRate, pitch and
			// volumeGainDb, which the real service applies, are ignored.
			byte[] wav = ESpeak.Write(text, voice, 1, 1, 1, path) ? File.ReadAllBytes(path) : null;
			File.Delete(path);
			if (wav == null) return Error(500, "INTERNAL", "Synthesis failed.");
			return Reply(200, new JsonObject { ["audioContent"] = Convert.ToBase64String(Linear16(wav, rate > 0 ? rate : ESpeak.SampleRate)) });
		}

		// espeak-ng's mono speech, resampled linearly to rate, as a 16-bit WAV (read and written by WavFile).
		static byte[] Linear16(byte[] wav, int rate)
		{
			var speech = UnityEngine.WavFile.Read(wav);
			var input = new float[speech.samples];
			speech.GetData(input, 0);
			var output = new float[(int)((long)input.Length * rate / speech.frequency)];
			for (int i = 0; i < output.Length; i++)
			{
				double x = (double)i * speech.frequency / rate;
				int k = (int)x;
				float a = input[k], b = k + 1 < input.Length ? input[k + 1] : a;
				output[i] = (float)(a + (b - a) * (x - k));
			}
			var clip = UnityEngine.AudioClip.Create("speech", output.Length, 1, rate, false);
			clip.SetData(output, 0);
			return UnityEngine.WavFile.ToBytes(clip);
		}

		static WebResponseData Reply(long code, JsonNode json) => new WebResponseData
		{
			Code = code, Body = Encoding.UTF8.GetBytes(json.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })),
			Headers = new Dictionary<string, string> { ["Content-Type"] = "application/json; charset=UTF-8" },
		};

		static WebResponseData Error(long code, string status, string message)
			=> Reply(code, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["status"] = status } });
	}
}
