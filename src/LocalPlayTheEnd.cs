/*
 * Shows the end-of-game sequence: one random clip from the "TheEndClips" set plays, then player
 * names scroll up like movie credits beside made-up roles. PlayEndCredits stores the ranked
 * entries and starts the clip. Reaching the clip's end, or having no clip at all, starts the
 * ScrollCredits coroutine. That coroutine tells other clients to save history for the first entry,
 * fills the text, speaks a credit line and moves the wrapper until AreCreditsComplete turns true.
 * Disabling the object releases the video player and stops the music.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.Common.Util;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalPlayTheEnd : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget = default;
    [SerializeField] private GameObject _playbackImages = default;
    [SerializeField] private RectTransform _creditsWrapper = default;
    [SerializeField] private TMP_Text _creditsTextLeft = default;
    [SerializeField] private TMP_Text _creditsTextRight = default;
    [SerializeField] private RectTransform _postCreditsText = default;

    [SerializeField] private float _scrollSpeed = 100;

    /// <summary>
    /// Entries are read in order: index 0 is titled The Winner and is the one whose history save is
    /// raised, and the last entry is The Loser.
    /// </summary>
    private List<LeaderboardEntry> _entries;

    private bool _creditsComplete;
    private IVideoPlayerWrapper _videoPlayer;

    private void OnEnable()
    {
        TheaterVideoOverlay.Instance.Show();
        _creditsTextLeft.text = "";
        _creditsTextRight.text = "";
        _playbackImages.SetActive(true);
    }

    private void OnDisable()
    {
        DisposeVideoPlayer();
        _playbackTarget.ClearRenderTexture();
        CreditsMusic.Instance.Stop();
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    public void PlayEndCredits(List<LeaderboardEntry> entries)
    {
        _entries = entries;
        _creditsComplete = false;
        _playbackTarget.enabled = false;

        DisposeVideoPlayer();

        List<string> randomVideos = Utils.GetRandomVideos(1, "TheEndClips");

        if (randomVideos == null || randomVideos.Count == 0)
        {
            gameObject.SetActive(true);
            // With no clip available, the credits start at once; null is passed because
            // LoopPointReached never reads its argument.
            LoopPointReached(null);
        }
        else
        {
            _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, randomVideos[0], "TheEndClips");
            _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
            gameObject.SetActive(true);
            if (_videoPlayer.IsPrepared())
            {
                PrepareComplete(_videoPlayer);
            }
            else
            {
                _videoPlayer.Prepare(PrepareComplete);
            }
        }
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _videoPlayer.Play(_playbackTarget, AudioManager.Instance.GetVideoClipMixerGroup());
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        DisposeVideoPlayer();
        _playbackImages.SetActive(false);
        StartCoroutine(ScrollCredits());
    }

    public bool AreCreditsComplete()
    {
        return _creditsComplete;
    }

    private List<string> GenerateTitles()
    {
        var titles = new List<string>
        {
            "The Winner",
            "Runner Up"
        };

        var remainingRoles = new List<string>
        {
            "Person on Street",
            "A Bush",
            "Street Cleaner",
            "School Child #3",
            "Mumbling Walker",
            "Jogger",
            "Fake Shemp",
            "Restaurant Patron"
        };

        // Fills the middle ranks with distinct roles drawn without replacement, leaving the last
        // slot for the loser. With five entries, two random roles follow The Winner and Runner Up,
        // and The Loser makes five titles. With two entries no role is drawn, and the second
        // player still gets Runner Up.
        while (titles.Count < _entries.Count - 1)
        { 
            var index = Random.Range(0, remainingRoles.Count);
            titles.Add(remainingRoles[index]);
            remainingRoles.RemoveAt(index);
        }

        titles.Add("The Loser");
        return titles;
    }

    private void UpdateCreditsText()
    {
        List<string> titles = GenerateTitles();

        for (var i = 0; i < _entries.Count; i++)
        {
            _creditsTextLeft.text += _entries[i].player.name + "\n";
            _creditsTextRight.text += titles[i] + "\n";
        }

        _creditsTextLeft.ForceMeshUpdate();
    }

    private IEnumerator ScrollCredits()
    {
        // Only a positive winning score triggers the save-history event, which is sent reliably to
        // every other client in the room.
        if (_entries[0].totalScore > 0)
        {
            PhotonNetwork.RaiseEvent((byte) PunConstants.PunEvents.LOCAL_PLAY_SAVE_HISTORY, _entries[0].userId, new RaiseEventOptions() { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
        }

        CreditsMusic.Instance.Play();
        DisposeVideoPlayer();
        _playbackImages.SetActive(false);

        var originalPosition = new Vector2(0, -334);
        _creditsWrapper.anchoredPosition = originalPosition;

        UpdateCreditsText();
        // The text is filled before this one-frame wait, so its bounds include the new lines when
        // the scroll distance is measured below.
        yield return null;

        StartCoroutine(SpeakWinner());

        // The trailing text sits 600 units below the top of the credit list, and the scroll runs
        // 1000 units beyond the list height so that text passes into view. With a 400-unit list at
        // speed 100, the scroll lasts about 14 seconds.
        _postCreditsText.anchoredPosition = new Vector2(0, (_creditsTextLeft.bounds.size.y + 600) * -1);

        var toMove = _creditsTextLeft.bounds.size.y + 1000;
        var moved = 0f;

        while (moved <= toMove)
        {
            moved += Time.deltaTime * _scrollSpeed * 1;
            _creditsWrapper.anchoredPosition = originalPosition + new Vector2(0, moved);
            yield return null;
        }

        _creditsComplete = true;
    }
    
    private IEnumerator SpeakWinner()
    {
        // The spoken credit line starts half a second after the scroll begins and runs alongside
        // it.
        yield return Yielders.Get(0.5f);
        StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetCreditScrollClip()));
    }
}
