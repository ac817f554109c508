/*
 * The cloud half of the game's speech: each line is synthesized by the Google Cloud Text-to-Speech service through
 * GoogleCloudTextToSpeech, and the LINEAR16 audio it returns is turned into a clip at the asked sample rate. A spoken
 * clip plays on an AudioSource of this object, so a speech lasts as long as its audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using UnityEngine;
using UnityEngine.Networking;

public class WtdGoogleCloudTtsManager : MonoBehaviour
{
    /// <summary>
    /// LINEAR16 audio starts with a WAV header of this size, followed by 16-bit little-endian mono samples.
    /// </summary>
    private const int WAV_HEADER_SIZE = 44;

    private readonly List<AudioSource> _playing = new List<AudioSource>();
    private double _sampleRate = Constants.DEFAULT_SAMPLE_RATE;
    private int _pendingSpeeches;
    private int _silenceCount;

    public Dictionary<string, string> GetLanguageOptionsForFrontEnd()
    {
        return WtdTtsManager.LANGUAGES;
    }

    public void SetSampleRate(double sampleRate)
    {
        _sampleRate = sampleRate;
    }

    public void Speak(string text, Gender? gender, string languageCode)
    {
        StartCoroutine(SpeakAndWait(text, gender, languageCode));
    }

    public IEnumerator SpeakAndWait(string text, Gender? gender, string languageCode)
    {
        var silenceCount = _silenceCount;
        AudioClip clip = null;
        _pendingSpeeches++;
        yield return Synthesize(text, gender, languageCode, c => clip = c);
        _pendingSpeeches--;
        // A line silenced while it was being synthesized is not spoken.
        if (clip == null || silenceCount != _silenceCount) yield break;

        var source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
        _playing.Add(source);
        while (source != null && source.isPlaying)
        {
            yield return null;
        }
    }

    public void GenerateAudioClip(string text, Gender? gender, Crosstales.RTVoice.AudioClipGenerated callback, string languageCode)
    {
        StartCoroutine(Synthesize(text, gender, languageCode, c => callback(c)));
    }

    public void Silence()
    {
        _silenceCount++;
        foreach (var source in _playing)
        {
            if (source != null) source.Stop();
        }
    }

    public bool IsSpeaking()
    {
        return _pendingSpeeches > 0 || _playing.Any(s => s != null && s.isPlaying);
    }

    /// <summary>
    /// Hands over null when the service could not be reached or refused the request.
    /// </summary>
    private IEnumerator Synthesize(string text, Gender? gender, string languageCode, Action<AudioClip> done)
    {
        var sampleRate = (int)_sampleRate;
        using (var request = GoogleCloudTextToSpeech.GetTTs(text, gender != Gender.FEMALE, languageCode, sampleRate))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Cloud speech failed: " + request.error + " " + request.downloadHandler.text);
                done(null);
                yield break;
            }

            var audio = Convert.FromBase64String(GoogleCloudTextToSpeech.GetAudio(request));
            var samples = new float[Math.Max(1, (audio.Length - WAV_HEADER_SIZE) / 2)];
            for (var i = 0; i < samples.Length && WAV_HEADER_SIZE + i * 2 + 1 < audio.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(audio, WAV_HEADER_SIZE + i * 2) / 32768f;
            }

            var clip = AudioClip.Create(text, samples.Length, 1, sampleRate, false);
            clip.SetData(samples, 0);
            done(clip);
        }
    }

    private void Update()
    {
        // Sources whose speech has ended are removed.
        for (var i = _playing.Count - 1; i >= 0; i--)
        {
            if (_playing[i] == null || !_playing[i].isPlaying)
            {
                Destroy(_playing[i]);
                _playing.RemoveAt(i);
            }
        }
    }
}
