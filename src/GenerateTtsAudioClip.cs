/*
 * Generates or speaks English text with the text-to-speech speaker. StoreVoices caches the first
 * en-US voice of each gender and returns early once any voice is cached. Generate writes audio
 * under a GUID name in persistent data and shows the path with ".wav" added. If no voice of the
 * chosen gender was cached, the speaker's default voice is used. Speak uses native speech after
 * removing bad characters.
 */
using System.Collections.Generic;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class GenerateTtsAudioClip : MonoBehaviour
{
    [SerializeField] private Toggle _isFemale;
    [SerializeField] private InputField _input;
    [SerializeField] private TMP_Text _text;
    private Dictionary<Gender, Voice> _voices = new Dictionary<Gender, Voice>();

    private void StoreVoices()
    {
        if (_voices.Count > 0) return;
        
        foreach (var voice in Crosstales.Common.Util.Singleton<Speaker>.Instance.Voices)
        {
            if (voice.Culture != "en-US") continue;
            if (_voices.ContainsKey(voice.Gender)) continue;

            _voices[voice.Gender] = voice;
        }
        Crosstales.Common.Util.Singleton<Speaker>.Instance.OnVoicesReady -= StoreVoices;
    }
    
    public void Generate()
    {
        StoreVoices();
        
        var text = _input.text;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var outputPath = Application.persistentDataPath + "/" + System.Guid.NewGuid().ToString();
        _voices.TryGetValue(_isFemale.isOn ? Gender.FEMALE : Gender.MALE, out var voice);
        
        Crosstales.Common.Util.Singleton<Speaker>.Instance.Generate(text, outputPath, voice, 1, 1, 1, true);
        
        Debug.Log("output to " + outputPath + ".wav");
        _text.text = "output to " + outputPath + ".wav";
    }

    public void Speak()
    {
        StoreVoices();
        
        var text = _input.text;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        Crosstales.Common.Util.Singleton<Speaker>.Instance.SpeakNative(text.RemoveBadCharacters());
    }
}
