/*
 * Maps each achievement to an unlocked and a locked icon, built once in Awake from three parallel
 * inspector arrays. The lookups return null for achievements that have no icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AchievementIconHolder : Singleton<AchievementIconHolder>
{
    /// <summary>
    /// The three arrays are matched by index, and each image array must be at least as long as this
    /// one.
    /// </summary>
    [SerializeField] private Achievement[] _achievements;
    [SerializeField] private Sprite[] _unlockedImages;
    [SerializeField] private Sprite[] _lockedImages;
    
    private Dictionary<Achievement, Sprite> _unlockedImageMap = new Dictionary<Achievement, Sprite>();
    private Dictionary<Achievement, Sprite> _lockedImageMap = new Dictionary<Achievement, Sprite>();


    private void Awake()
    {
        // A repeated achievement keeps the icons from its last index.
        for (int i = 0; i < _achievements.Length; i++)
        {
            Achievement achievement = _achievements[i];
            _unlockedImageMap[achievement] = _unlockedImages[i];
            _lockedImageMap[achievement] = _lockedImages[i];
        }
    }


    public Sprite GetUnlockedImage(Achievement achievement)
    {
        // A missing key throws, and that is caught and returned as null, which callers assign
        // straight to an Image sprite.
        try
        {
            return _unlockedImageMap[achievement];
        }
        catch (Exception) 
        {
            return null;
        }
    }
    
    
    public Sprite GetLockedImage(Achievement achievement)
    {
        try
        {
            return _lockedImageMap[achievement];
        }
        catch (Exception) 
        {
            return null;
        }
    }
}
