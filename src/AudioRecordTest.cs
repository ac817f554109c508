/*
 * Tests sending raw audio between clients through Photon. The component connects with project
 * settings and, once connected to the master server, shows the UI and joins or creates a shared
 * test room. Audio data arrives through RPCs, is decoded into floats and can be played back as a
 * new clip. The playback button appears only after some audio has been received.
 */
using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class AudioRecordTest : MonoBehaviourPunCallbacks
{
    private const int _recordLength = 5;
    [SerializeField] private GameObject _playbackButton;

    private float[] _receivedAudio;
    private AudioSource _audioSource;
    private Canvas _canvas;
    
    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        _canvas = GetComponentInChildren<Canvas>();
        _canvas.gameObject.SetActive(false);
    }

    private void Start()
    {
        PhotonNetwork.ConnectUsingSettings();
    }

    private void Update()
    {
        _playbackButton.SetActive(_receivedAudio != null);
    }

    public override void OnConnectedToMaster()
    {
        _canvas.gameObject.SetActive(true);
        PhotonNetwork.JoinOrCreateRoom("AUDIO_TEST", new RoomOptions(), null);
    }

    public void RecordAudio()
    {
    }

    private IEnumerator WaitForRecord()
    {
        yield return Yielders.Get(5.1f);
        // The array holds samples times channels because GetData returns interleaved samples for
        // every channel.
        var audioData = new float[_audioSource.clip.samples * _audioSource.clip.channels];
        _audioSource.clip.GetData(audioData, 0);
        AudioUtil.Encode(audioData, bytes =>
        {
            Debug.LogError("Size of bytes " + bytes.Length);
            // The encode callback is sent to Unity's main-thread dispatcher, so the RPC is issued
            // from the main thread.
            UnityMainThreadDispatcher.Instance().Enqueue(SendAudio(bytes));
        });
    }

    public IEnumerator SendAudio(byte[] audioData)
    {
        Debug.LogError("clip samples " + _audioSource.clip.samples);
        Debug.LogError("clip frequency " + _audioSource.clip.frequency);
        Debug.LogError("clip channels " + _audioSource.clip.channels);

        // RpcTarget.All includes the sender, so the sending client also receives and decodes its
        // own audio.
        photonView.RPC(nameof(ReceivedAudio), RpcTarget.All, audioData);

        yield return null;
    }

    [PunRPC]
    public void ReceivedAudio(byte[] data)
    {
        Debug.LogError("Received byte[] of " + data.Length);
        AudioUtil.Decode(data, floats =>
        {
            Debug.LogError("Decoded audio");
            _receivedAudio = floats;
        });
    }

    [PunRPC]
    public void ReceivedAudioFloats(float[] floats)
    {
        Debug.LogError("Received floats[] of " + floats.Length);
        _receivedAudio = floats;
    }

    public void PlaybackReceivedAudio()
    {
        if (_receivedAudio == null)
        {
            Debug.LogError("Received audio is null");
            return;
        }

        var length = _receivedAudio.Length;
        _audioSource.clip = null;
        // The data is treated as mono at 44.1 kHz, so five seconds of audio is 220500 samples.
        _audioSource.clip = AudioClip.Create("playback", length, 1, 44100, false);
        Debug.LogError("playing back clip with samples " + _audioSource.clip.samples);

        _audioSource.clip.SetData(_receivedAudio, 0);

        _audioSource.Play();
    }
}
