/*
 * Speech-output contract built on RT-Voice types. SpeakAndWait returns an IEnumerator for use as a
 * Unity coroutine, so callers yield until the speech ends, while Speak returns at once. Gender and
 * language code are optional on the speak calls, and GenerateAudioClip hands its pre-generated
 * clip to an RT-Voice callback.
 */
using System.Collections.Generic;
using System.Collections;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Crosstales.RTVoice.Model.Event;
using Crosstales.RTVoice.Model.Wrapper;
using Crosstales.RTVoice.Tool;
using Crosstales.RTVoice.Util;
using UnityEngine;
using UnityEngine.Events;

public interface IWtdTtsManager
{
    /// <summary>
    /// Speaks a text and waits for it to end.
    /// </summary>
    /// <param name="gender">Information</param>
    IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null);

    /// <summary>
    /// Speaks a text.
    /// </summary>
    /// <param name="gender">Information</param>
    void Speak(string text, Gender? gender = null, string languageCode = null);

    /// <summary>
    /// Stops all speeches.
    /// </summary>
    void SilenceAll();

    bool IsSpeaking();

    /// <summary>
    /// Generates an <see cref="AudioClip"/> for the given text.
    /// Use it for pre-generation.
    /// </summary>
    /// <param name="gender">Information</param>
    void GenerateAudioClip(string text, Gender? gender, Crosstales.RTVoice.AudioClipGenerated callback, string languageCode = null);

    /// <summary>
    /// The result is nullable, so callers must handle null before using it as a time.
    /// </summary>
    float? GetTtsEndOfClipCutOffTime(string languageCode);

    void SetSampleRate(double sampleRate);
}
