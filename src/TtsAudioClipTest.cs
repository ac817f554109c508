/*
 * Initializes WtdTtsManager and queues three SubmittedDub texts, each with a voice gender, then
 * plays every dub's toPlayback clips one at a time through this object's AudioSource. The waits of
 * one second and then two seconds come before any clip is read, and one more second separates
 * dubs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TtsAudioClipTest : MonoBehaviour
{
    void Awake()
    {
        WtdTtsManager.Instance.Init();
        StartCoroutine(WaitAndPlay());
    }

    private System.Collections.IEnumerator WaitAndPlay()
    {
        yield return Yielders.Get(1f);
        
        dubs.Add(new SubmittedDub("", "", "This is female", Crosstales.RTVoice.Model.Enum.Gender.FEMALE));
        dubs.Add(new SubmittedDub("", "", "This is male", Crosstales.RTVoice.Model.Enum.Gender.MALE));
        dubs.Add(new SubmittedDub("", "", "This is (farts) a farter", Crosstales.RTVoice.Model.Enum.Gender.MALE));

        yield return Yielders.Get(2f);

        AudioSource source = GetComponent<AudioSource>();
        foreach (var dub in dubs)
        {
            foreach (var playback in dub.toPlayback)
            {
                source.clip = playback.audioClip;
                source.Play();
                // Waiting a frame after Play means isPlaying is first checked on the next frame,
                // not in the same frame the clip was started.
                yield return null;
                while (source.isPlaying)
                {
                    yield return null;
                }
            }
            yield return Yielders.Get(1f);
        }
    }

    private List<SubmittedDub> dubs = new List<SubmittedDub>();
}
