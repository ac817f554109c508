/*
 * Plays one movie clip once per submitted dub, then lets the local player vote between the first
 * two entries. VoteOnDubs stores the dubs, decides whether this player may vote, labels the
 * buttons and prepares the video. PrepareComplete starts playback and WaitAndPlayDub. At the dub
 * start time, WaitAndPlayDub plays a recorded voice-over, or it speaks the dub text with
 * text-to-speech and shows a subtitle while the clip is muted. EndOfMovie rewinds for the next
 * dub, and after the last one it shows the vote buttons or hides the UI. While speech is still
 * running, end-of-clip handling waits for it.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VoteOnDubsUi : MonoBehaviour
{
    [SerializeField]
    private RawImage _videoPlaybackTarget;
    [SerializeField]
    private GameObject _buttonUi;
    [SerializeField]
    private Button _button1;
    [SerializeField]
    private TMP_Text _button1Text;
    [SerializeField]
    private Button _button2;
    [SerializeField]
    private TMP_Text _button2Text;
    [SerializeField]
    private TMP_Text _subtitleText;
    [SerializeField]
    private AudioSource _voiceOverAudioSource;

    /// <summary>
    /// Played in order, but only entries 0 and 1 can be voted for.
    /// </summary>
    private List<SubmittedDubOld> _dubs;
    private int _dubPlaybackIndex = 0;
    private string _movie;
    private IVideoPlayerWrapper _videoPlayer;
    /// <summary>
    /// False when the local player wrote any of the dubs, so they never get the vote buttons.
    /// </summary>
    private bool _canVote = true;
    /// <summary>
    /// Set by EndOfMovie and cleared at each PrepareComplete. AlignTtsAndVideo reads it to finish
    /// the round if the clip ended during speech.
    /// </summary>
    private bool _videoPlaybackComplete = false;
    private AudioSource _videoAudioSource;
    /// <summary>
    /// While true, EndOfMovie only records that the clip ended and then returns.
    /// </summary>
    private bool _waitingForDubComplete = false;

    private void Awake()
    {
        // The clip's own sound source, kept separate from the voice-over source so that each can
        // be muted independently.
        _videoAudioSource = GetComponent<AudioSource>();
        _buttonUi.SetActive(false);
        // Button 1 votes for dub 0 and button 2 votes for dub 1.
        _button1.onClick.AddListener(() => UserVotedForDub(0));
        _button2.onClick.AddListener(() => UserVotedForDub(1));
    }

    public void VoteOnDubs(string movie, List<SubmittedDubOld> dubs)
    {
        _movie = movie;
        _dubs = dubs;
        _dubPlaybackIndex = 0;
        _buttonUi.SetActive(false);
        _subtitleText.text = "";
        _canVote = true;

        for (int i = 0; i < dubs.Count; i++)
        {
            if (dubs[i].userId == PhotonNetwork.LocalPlayer.UserId)
            {
                _canVote = false;
                break;
            }
        }

        if (dubs.Count > 0)
        {
            // A null dub text gets a placeholder label, and a missing entry reads <None>.
            _button1Text.text = dubs[0].dub ?? "<First Entry Voice Over>";
        }
        else
        {
            _button1Text.text = "<None>";
        }

        if (dubs.Count > 1)
        {
            _button2Text.text = dubs[1].dub ?? "<Second Entry Voice Over>";
        }
        else
        {
            _button2Text.text = "<None>";
        }

        PrepareMovie();
    }

    private void PrepareMovie()
    {
        _subtitleText.gameObject.SetActive(false);
        // Any previous player is disposed before a new one is built for this movie at 960x540, fit
        // inside.
        _videoPlayer?.Dispose();
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _movie, null, 960, 540, false, aspectRatio: UnityEngine.Video.VideoAspectRatio.FitInside);
        _videoPlayer.SetLoopPointReachedCallback(EndOfMovie);
        gameObject.SetActive(true);

        // A player that is already prepared goes straight to PrepareComplete.
        if (_videoPlayer.IsPrepared() == false)
        {
            _videoPlayer.Prepare(PrepareComplete);
        }
        else
        {
            PrepareComplete(_videoPlayer);
        }
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _subtitleText.gameObject.SetActive(false);

        // Skip mode jumps to EndOfMovie, which calls back here for each remaining dub, so the
        // whole round completes without any playback.
        if (GameManager.SKIP_VIDEO_MODE)
        {
            EndOfMovie(_videoPlayer);
            return;
        }

        // Reset for each dub: stop the prior voice-over, restore clip volume and clear the
        // completion flag.
        _voiceOverAudioSource.Stop();
        _videoAudioSource.volume = 1;
        _videoPlaybackComplete = false;
        videoPlayer.Play(_videoPlaybackTarget);
        StartCoroutine(WaitAndPlayDub());
    }

    private IEnumerator WaitAndPlayDub()
    {
        _waitingForDubComplete = true;
        var (startTime, endTime) = Utils.GetMovieDubStartAndEndTimes(_movie);
        Debug.Log("Start at " + startTime + " end at " + endTime + " total length " + _videoPlayer.GetClipLength());
        // The start time is a delay measured from when playback began.
        yield return Yielders.Get(startTime);

        // A recorded voice-over wins over speech. The subtitle is hidden, the clip is muted until
        // the recording stops, and the clip end is not deferred.
        if (_dubs[_dubPlaybackIndex].decodedVoiceOver != null)
        {
            AudioUtil.Play(_voiceOverAudioSource, _dubs[_dubPlaybackIndex].decodedVoiceOver);
            _subtitleText.gameObject.SetActive(false);
            StartCoroutine(VoiceOverVolume());
            _waitingForDubComplete = false;
        }
        else
        {
            _videoAudioSource.volume = 0;
            Crosstales.RTVoice.Speaker.Instance.SpeakNative(_dubs[_dubPlaybackIndex].dub, Crosstales.RTVoice.Speaker.Instance.VoiceForName("Alex"));
            _subtitleText.text = "\"" + _dubs[_dubPlaybackIndex].dub + "\"";
            _subtitleText.gameObject.SetActive(true);
            // The end time may be null, and then no alignment against the clip position takes
            // place.
            StartCoroutine(AlignTtsAndVideo(endTime));
        }
    }

    /// <summary>
    /// Waits for speech to start, keeps the clip muted until the dub end time, and pauses the video
    /// if speech is still running. Once speech stops, it resumes the video, or runs the deferred
    /// EndOfMovie if the clip already ended. For example, with an end time of 4 s and speech until
    /// 6 s, the video pauses from 4 s to 6 s.
    /// </summary>
    private IEnumerator AlignTtsAndVideo(float? dubEndTime)
    {
        _videoAudioSource.volume = 0;

        // Speech starts asynchronously, so isSpeaking is polled each frame until it turns true.
        while (!Crosstales.RTVoice.Speaker.Instance.isSpeaking)
        {
            yield return null;
        }

        var pausedVideo = false;

        if (dubEndTime.HasValue)
        {
            while (_videoPlayer.GetPlaybackTime() < dubEndTime.Value)
            {
                _videoAudioSource.volume = 0;
                yield return null;
            }

            if (Crosstales.RTVoice.Speaker.Instance.isSpeaking)
            {
                _videoPlayer.Pause();
                pausedVideo = true;
            }
            else
            {
                _videoAudioSource.volume = 1;
            }
        }

        while (Crosstales.RTVoice.Speaker.Instance.isSpeaking)
        {
            _videoAudioSource.volume = 0;
            yield return null;
        }

        // Cleared before the branches, so the deferred EndOfMovie call below is not ignored.
        _waitingForDubComplete = false;

        if (pausedVideo)
        {
            _videoPlayer.Unpause();
            _videoAudioSource.volume = 1;
        }
        else if (_videoPlaybackComplete)
        {
            EndOfMovie(_videoPlayer);
        }
    }

    private IEnumerator VoiceOverVolume()
    {
        _videoAudioSource.volume = 0;

        while (_voiceOverAudioSource.isPlaying)
        {
            yield return null;
        }

        _videoAudioSource.volume = 1;
    }

    private void EndOfMovie(IVideoPlayerWrapper videoPlayer)
    {
        _videoPlaybackComplete = true;
        Debug.Log("End of movie " + _waitingForDubComplete);

        // Defers while text-to-speech is still aligning. AlignTtsAndVideo calls back here once
        // speech ends.
        if (_waitingForDubComplete)
        {
            return;
        }

        _voiceOverAudioSource.Stop();
        _subtitleText.gameObject.SetActive(false);

        // With two dubs, index 1 replays the clip from zero, and index 2 ends the round.
        _dubPlaybackIndex++;
        if (_dubPlaybackIndex >= _dubs.Count)
        {
            if (_canVote)
            {
                _buttonUi.gameObject.SetActive(true);
            }
            else
            {
                WaitForVotes();
            }
        }
        else
        {
            _videoPlayer.SetPlaybackTime(0);
            PrepareComplete(_videoPlayer);
        }
    }

    private void UserVotedForDub(int index)
    {
        // A button without an entry does nothing; otherwise sends the chosen dub's user id to
        // GameManager, then hides this UI.
        if (index >= _dubs.Count)
        {
            return;
        }
        GameManager.INSTANCE.SubmitVote(_dubs[index].userId);
        WaitForVotes();
    }

    private void WaitForVotes()
    {
        gameObject.SetActive(false);
        // Also cuts off any speech still playing.
        Crosstales.RTVoice.Speaker.Instance.Silence();
    }

    public string GetCurrentMovie()
    {
        return _movie;
    }
}
