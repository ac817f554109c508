/*
 * Maps clip file names to thumbnail sprites, keying each serialized sprite by its name plus
 * ".mp4". The lookup is built once by Init, which both Awake and HasThumbnail call.
 */
using System.Collections.Generic;
using UnityEngine;

public class VideoClipThumbnailHelper : Singleton<VideoClipThumbnailHelper>
{
    [SerializeField] private Sprite[] _sprites;

    private Dictionary<string, Sprite> _spriteLookup = new Dictionary<string, Sprite>();
    private bool _initialized = false;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (_initialized)
        {
            return;
        }

        foreach (var sprite in _sprites)
        {
            // A sprite named "intro" is found under "intro.mp4"; if two sprites share a name, the
            // last one wins.
            _spriteLookup[$"{sprite.name}.mp4"] = sprite;
        }

        _initialized = true;
    }

    public Sprite GetSpriteForClip(string clipName)
    {
        return _spriteLookup.GetOrElse(clipName, null);
    }

    public bool HasThumbnail(string clipName)
    {
        Init();
        return _spriteLookup.ContainsKey(clipName);
    }
}
