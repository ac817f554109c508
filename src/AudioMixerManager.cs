/*
 * Holds the mixer that the dubs play through (prefab "AudioMixerManager" in bundle "audio-mixer").
 * Volumes are the settings' 0 to 10 steps, turned into decibels the way AudioManager does it and
 * kept at or above the mixer's -80 dB floor: 10 is 0 dB, 5 about -6 dB, 0 is -80 dB. The saved dub
 * and dub sound-effect volumes are applied on Start.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerManager : MonoBehaviour
{
    private const float MIN_DB = -80f;

    private static AudioMixerManager _instance;

    public static AudioMixerManager Instance
    {
        get { return _instance == null ? FindObjectOfType<AudioMixerManager>() : _instance; }
    }

    [SerializeField]
    private AudioMixer _mixer;
    [SerializeField]
    private AudioMixerGroup _dubTtsMixerGroup;
    [SerializeField]
    private AudioMixerGroup _dubSfxMixerGroup;

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        SetDubVolume(settings.dubVolume);
        SetDubSfxVolume(settings.dubSfxVolume);
    }

    public void SetVolume(string exposedParam, int volumeValue)
    {
        _mixer.SetFloat(exposedParam, Mathf.Max(MIN_DB, AudioManager.LinearToDecibel(volumeValue)));
    }

    public void SetDubVolume(int volumeValue)
    {
        SetVolume("DubVolume", volumeValue);
    }

    public void SetDubSfxVolume(int volumeValue)
    {
        SetVolume("DubSfxVolume", volumeValue);
    }

    public AudioMixerGroup GetDubSfxMixerGroup()
    {
        return _dubSfxMixerGroup;
    }

    public AudioMixerGroup GetDubTtsMixerGroup()
    {
        return _dubTtsMixerGroup;
    }
}
