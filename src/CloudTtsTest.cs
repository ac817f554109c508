/*
 * Stress-tests the text-to-speech manager by speaking numbered copies of a phrase one after
 * another, waiting for each to finish. Because the counter is incremented before each phrase, it
 * speaks counts 1 to 501. TestAllLanguages speaks the phrase in a male and then a female voice for
 * every front-end language.
 */
using System.Collections;
using Crosstales.RTVoice;
using UnityEngine;

public class CloudTtsTest : MonoBehaviour
{
    public string text = "This is a test";

    private void Start()
    {
        StartCoroutine(Test());
    }

    private IEnumerator TestAllLanguages()
    {
        var speaker = GetComponent<WtdGoogleCloudTtsManager>();
        
        foreach (var language in speaker.GetLanguageOptionsForFrontEnd().Keys)
        {
            Debug.Log(language);
            yield return WtdTtsManager.Instance.SpeakAndWait(text, Crosstales.RTVoice.Model.Enum.Gender.MALE, language);
            yield return WtdTtsManager.Instance.SpeakAndWait(text, Crosstales.RTVoice.Model.Enum.Gender.FEMALE, language);
        }
    }

    private IEnumerator Test()
    {
        var count = 0;
        while (count <= 500)
        {
            Debug.Log(++count);

            yield return WtdTtsManager.Instance.SpeakAndWait(text + " " + count, languageCode: "en-US");
        }
    }
}
