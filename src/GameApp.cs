using AYUI.UIFrame;

public static class GameApp
{
    public static GameMode Mode;
    public static Player player;
    public static LevelMgr levelMgr;

    // Does what the level-select screens do: picks the mode and the level, then opens the play screen.
    public static void Start(AY_ViewManager viewManager, GameMode mode, int level, LevelInfo puzzle = null, int puzzleId = 0)
    {
        levelMgr = new LevelMgr();
        player = new Player { SelectedLevel = level, TopLevel = level, fetchedPuzzle = puzzle, fetchedPuzzleID_Base10 = puzzleId };
        Mode = mode;
        viewManager.GotoScreen("PlayGroundScreen", null);
    }
}
