/*
 * Drives the mixer's "MasterVolume" every frame from an inspector slider value, using either a
 * plain log conversion or a curved mapping. For example, 0.5 gives about -6 dB with log and about
 * -10.7 dB with the curve.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerVolumeTest : MonoBehaviour
{
    [SerializeField] private float _volume;
    [SerializeField] private AudioMixer _mixer;
    [SerializeField] private bool _useLog;

    private const float MAX_DB = 0;
    private const float MIN_DB = -80;
    private const float DEFAULT_VOLUME_PERCENT = 1f;

    void Update()
    {
        if (_useLog)
        {
            _mixer.SetFloat("MasterVolume", LinearToDecibel(_volume));
        }
        else
        {
            _mixer.SetFloat("MasterVolume", GetVolumeDb(_volume));
        }
    }

    float LinearToDecibel(float linear)
    {
        float dB;

        if (linear != 0)
            dB = 20.0f * Mathf.Log10(linear);
        else
            dB = -144.0f;

        return dB;
    }

    public float GetVolumeDb (float iVolume)
    {
        float dB = MIN_DB;
        if(iVolume > DEFAULT_VOLUME_PERCENT)
        {
            dB = Mathf.Lerp(0f, MAX_DB, (iVolume - DEFAULT_VOLUME_PERCENT) / (1f - DEFAULT_VOLUME_PERCENT));
        }
        else {
            iVolume /= DEFAULT_VOLUME_PERCENT;
            // Quarter-circle curve: 0 maps to -80 dB, 1 maps to 0 dB, and the curve rises steeply
            // at low volumes.
            float lerp = (float)System.Math.Sqrt(1 - (((iVolume - 1) * (iVolume - 1))));
            dB = Mathf.Lerp(MIN_DB, MAX_DB, lerp);
        }

        return dB;
    }
}
