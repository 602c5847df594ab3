/*
 * Serializable save data held by Persistence: one GamemodeStats per game mode, each with slowest
 * and fastest times, play count, highest score and a list of single-game results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Statistics{
    [Serializable]
    public class GameResult{
        public float time;
        public int score;
        public int flies;
        public int beetles;
        public int moths;
        public string causeOfEnd;
    }

    [Serializable]
    public class GamemodeStats{
        public float slowest;
        /// <summary>
        /// Starts at 1e12 instead of 0, so any real time is lower.
        /// </summary>
        public float fastest = 1e12f;
        public int played;
        public int highestScore;
        public List<GameResult> results = new List<GameResult>();
    }
    
    public GamemodeStats speedrunStats = new GamemodeStats();
    public GamemodeStats allyoucaneatStats = new GamemodeStats();
    public GamemodeStats donotstarveStats = new GamemodeStats();
}
