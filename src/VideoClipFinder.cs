/*
 * Picks the clip for each round from StreamingAssets/VideoClips. A clip is not picked twice in one
 * game (until every clip has been played). Clips seen in earlier games (the save data's
 * lifetimeViewedClips) wait until every clip has been seen; then that list starts over
 * (hasCycledClips) while the most recently used clips (recentlyUsedClips, up to half of all clips)
 * are still passed over. A clip queued by the Twitch vote is the next one picked. The Twitch vote
 * offers clips that have a thumbnail, drawn the same way.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VideoClipFinder
{
    private const string CLIP_FOLDER = "VideoClips";
    private const int TWITCH_VOTE_CLIP_COUNT = 3;

    private readonly List<string> _clips;
    private readonly HashSet<string> _usedThisGame = new HashSet<string>();
    private string _queuedClip;

    public VideoClipFinder()
    {
        _clips = Utils.GetClipsFromStreamingAssetsFolder(CLIP_FOLDER);
    }

    public string GetClip()
    {
        string clip = _queuedClip;
        _queuedClip = null;
        if (clip == null)
        {
            List<string> candidates = GetCandidateTiers().FirstOrDefault(x => x.Count > 0);
            clip = candidates == null ? null : candidates[Random.Range(0, candidates.Count)];
        }

        if (clip != null)
        {
            _usedThisGame.Add(clip);
        }

        return clip;
    }

    public void SetClipRecentlyUsed(string clip)
    {
        _usedThisGame.Add(clip);

        WtdSaveData saveData = SaveDataManager.Instance.GetSaveData();
        saveData.recentlyUsedClips.Remove(clip);
        saveData.recentlyUsedClips.Add(clip);
        while (saveData.recentlyUsedClips.Count > Mathf.Max(1, _clips.Count / 2))
        {
            saveData.recentlyUsedClips.RemoveAt(0);
        }

        saveData.lifetimeViewedClips.Add(clip);
        if (_clips.All(saveData.lifetimeViewedClips.Contains))
        {
            saveData.lifetimeViewedClips.Clear();
            saveData.hasCycledClips = true;
        }

        SaveDataManager.Instance.Save();
    }

    public List<string> GetClipsForTwitchVote()
    {
        List<string> options = new List<string>();
        foreach (List<string> tier in GetCandidateTiers())
        {
            List<string> withThumbnails = tier.Where(HasThumbnail).ToList();
            withThumbnails.Shuffle();
            options.AddRange(withThumbnails.Take(TWITCH_VOTE_CLIP_COUNT - options.Count));
        }

        return options;
    }

    /// <summary>
    /// A vote needs at least two clips to choose from.
    /// </summary>
    public bool HasTwitchVoteClips()
    {
        return GetCandidateTiers().Sum(x => x.Count(HasThumbnail)) >= 2;
    }

    public void QueueNextClip(string clip)
    {
        _queuedClip = clip;
    }

    /// <summary>
    /// Clips not yet played in this game, best first: never seen, seen but not recent, recent.
    /// </summary>
    private List<List<string>> GetCandidateTiers()
    {
        WtdSaveData saveData = SaveDataManager.Instance.GetSaveData();
        List<string> unused = _clips.Where(x => !_usedThisGame.Contains(x)).ToList();
        if (unused.Count == 0)
        {
            _usedThisGame.Clear();
            unused = new List<string>(_clips);
        }

        return new List<List<string>>
        {
            unused.Where(x => !saveData.lifetimeViewedClips.Contains(x) && !saveData.recentlyUsedClips.Contains(x)).ToList(),
            unused.Where(x => saveData.lifetimeViewedClips.Contains(x) && !saveData.recentlyUsedClips.Contains(x)).ToList(),
            unused.Where(x => saveData.recentlyUsedClips.Contains(x)).ToList()
        };
    }

    private static bool HasThumbnail(string clip)
    {
        return VideoClipThumbnailHelper.Instance != null && VideoClipThumbnailHelper.Instance.HasThumbnail(clip);
    }
}
