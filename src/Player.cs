/*
 * Tracks level progress. SelectedLevel is the global level to play and TopLevel the highest
 * unlocked, and through GameApp.levelMgr, which must be set first, the pack and the place within
 * it are derived. The win handlers build a LevelWinInfo for each mode, but only the normal one
 * moves progress. ConditionEvent runs named one-time checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Player
{
    public class LevelWinInfo
    {
        public int Level;
        public int MapSize;
        public int Tries;
        public bool IsNewLevel;
        public bool IsMainLevelFinished;
        public bool IsAllLevelFinished;
    }

    public int SelectedLevel = 1;
    // The highest level unlocked.
    public int TopLevel = 1;
    public LevelInfo fetchedPuzzle;
    public int fetchedPuzzleID_Base10;
    public bool _win_all_panel_test;
    public bool _win_main_panel_test;
    /// <summary>
    /// Kept in memory only, so finished events start over with each new Player.
    /// </summary>
    private readonly HashSet<string> doneEvents = new HashSet<string>();

    private LevelMgr levelMgr => GameApp.levelMgr;

    public int SelectedMainLevel => levelMgr.ConvertToPack(SelectedLevel);

    /// <summary>
    /// Example with pack counts 5 and 10: level 7 is in pack 2, and it is level 7 - 5 = 2 of that
    /// pack.
    /// </summary>
    public int SelectedSubLevel => SelectedLevel - levelMgr.packs.Take(SelectedMainLevel - 1).Sum(p => p.count);

    public bool IsNewLevel()
    {
        // Replaying a level below TopLevel is not new.
        return SelectedLevel >= TopLevel;
    }

    // The handler runs each time until it returns true once; then never again.
    public void ConditionEvent(string name, Func<bool> handler)
    {
        if (!doneEvents.Contains(name) && handler())
        {
            doneEvents.Add(name);
        }
    }

    // Unlocks the next level and selects it, so that it loads next.
    public LevelWinInfo HandleNormalLevelUp(int tries)
    {
        var info = new LevelWinInfo
        {
            Level = SelectedLevel,
            Tries = tries,
            IsNewLevel = IsNewLevel(),
            IsMainLevelFinished = SelectedSubLevel == levelMgr.packs[SelectedMainLevel - 1].count,
            IsAllLevelFinished = SelectedLevel == levelMgr.levelCount,
        };
        if (info.IsNewLevel)
        {
            TopLevel = SelectedLevel + 1;
        }
        // On the last level SelectedLevel stays put, so the same level is selected again.
        if (!info.IsAllLevelFinished)
        {
            SelectedLevel++;
        }
        return info;
    }

    public LevelWinInfo HandleDailyLevelWin(int level, int mapSize, int tries)
    {
        return new LevelWinInfo { Level = level, MapSize = mapSize, Tries = tries };
    }

    public LevelWinInfo HandleFetchedLevelWin(int mapSize, int tries)
    {
        return new LevelWinInfo { Level = fetchedPuzzleID_Base10, MapSize = mapSize, Tries = tries };
    }
}
