/*
 * Initializes WtdTtsManager and then, forever, speaks a male line, waits two seconds, speaks a
 * female line and waits two seconds; each SpeakAndWait runs as a nested coroutine, so the next
 * step waits for it to finish.
 */
using System.Collections;
using UnityEngine;

public class TtsTest : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        StartCoroutine(TestSpeaking());
    }

    private IEnumerator TestSpeaking()
    {
        WtdTtsManager.Instance.Init();
        yield return new WaitForSeconds(0.05f);

        while (true)
        {
            // These are verbatim strings, so \r is a literal backslash and r, not a carriage
            // return.
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait(@"This is a male voice \r test", Crosstales.RTVoice.Model.Enum.Gender.MALE));
            yield return new WaitForSeconds(2f);
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait(@"This is a female voice \r test", Crosstales.RTVoice.Model.Enum.Gender.FEMALE));
            yield return new WaitForSeconds(2f);
        }
    }
}
