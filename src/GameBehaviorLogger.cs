/*
 * Records how each game is played: its players and audience at the start, whether the same
 * players went again, the largest audience and how many audience members came over its course,
 * its length and whether it reached the end. SubmitData writes the games recorded since the last
 * submission to the log as JSON and starts a new batch; no host is named for these records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameBehaviorLogger
{
    [Serializable]
    private class GameRecord
    {
        public int players;
        public int audience;
        public bool samePlayers;
        public int maxAudience;
        public int lifetimeAudience;
        public float lengthSeconds;
        public bool completed;
    }

    private static GameBehaviorLogger _instance;

    public static GameBehaviorLogger Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameBehaviorLogger();
            }

            return _instance;
        }
    }

    private readonly List<GameRecord> _games = new List<GameRecord>();
    private GameRecord _currentGame;
    private float _currentGameStartTime;

    public void Init()
    {
    }

    public void GameStarted(int players, int audience, bool samePlayers)
    {
        EndCurrentGame(false);
        _currentGame = new GameRecord
        {
            players = players,
            audience = audience,
            samePlayers = samePlayers,
            maxAudience = audience,
            lifetimeAudience = audience
        };
        _currentGameStartTime = Time.realtimeSinceStartup;
        _games.Add(_currentGame);
    }

    public void AudienceCountChanged(int audience, int lifetimeAudience)
    {
        if (_currentGame == null)
        {
            return;
        }

        _currentGame.maxAudience = Mathf.Max(_currentGame.maxAudience, audience);
        _currentGame.lifetimeAudience = lifetimeAudience;
    }

    public void EndOfGame()
    {
        EndCurrentGame(true);
    }

    private void EndCurrentGame(bool completed)
    {
        if (_currentGame == null)
        {
            return;
        }

        _currentGame.completed = completed;
        _currentGame.lengthSeconds = Time.realtimeSinceStartup - _currentGameStartTime;
        _currentGame = null;
    }

    public void SubmitData()
    {
        EndCurrentGame(false);
        if (_games.Count == 0)
        {
            return;
        }

        Debug.Log("Game behavior: " + JsonHelper.ToJson(_games.ToArray()));
        _games.Clear();
    }
}
